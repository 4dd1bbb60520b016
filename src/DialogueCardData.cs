/*
 * A dialogue card: a speaking character's line with presentation settings, and options that can
 * jump elsewhere at a price.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DialogueOptions {
    public string jumpTo;
    public string label;
    public int price;
}

public class DialogueCardData : CardData {
    public string dialogue;
    public IList<DialogueOptions> options;
    public string character;
    public string clothingSet;
    public string eyeExpressionSet;
    public string mouthExpressionSet;
    public string direction;
    public string blush;
    public string gradient;
    public string nameOverride;
    public bool hideCharacter;
    /// <summary>
    /// Keeps 0.2 when the card's JSON omits this property, because deserialisation leaves the
    /// initialiser's value in place.
    /// </summary>
    public float transitionTime = 0.2f;
}
