/*
 * Card listing asset names per key for building a character.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CreateCharacterCardData : CardData {
    public string gender;
    public IDictionary<string, IList<string>> assets;
}
