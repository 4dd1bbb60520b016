/*
 * Empty type with no fields; it holds no choice data.
 */
using UnityEngine;

public class CharacterPresetChoiceData {

}
