/*
 * Card offering preset characters, with a default and rows of choice characters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

public class CharacterPresetCardData : CardData {
    public string gender;
    public CharacterData defaultcharacter;
    public IList<IList<CharacterData>> choices;
}
