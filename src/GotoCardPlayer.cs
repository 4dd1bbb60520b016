/*
 * Runs a conditional jump card. It compares a runtime book property with the card's condition, and
 * when the test passes it emits the index found for the card's label. Otherwise it emits null, so
 * play moves on by one.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class GotoCardPlayer : CardPlayer
{
    public GotoCardPlayer() { }

    public override IEnumerator Run(CardData card, IObserver<int?> observer)
    {
        yield return null;
        Debug.Log("Go To Card Player");
        var gotoCard = card as GotoCardData;
        Debug.Log(gotoCard.property);

        try
        {
            // A missing property throws; it is logged and the test counts as failed.
            var propertyValue = gameState.BookData.runtimeData.properties[gotoCard.property];
            var passCondition = false;
            var condition = gotoCard.condition;

            Debug.Log("PropertyVal: " + propertyValue + " " + condition + " " + gotoCard.logic);
            // Null, empty or is means string equality, and is not means string inequality. The
            // greater and less tests parse both sides as integers, so property 7 against condition
            // 10 is not greater, even though the strings compare the other way. Any other logic
            // value leaves the test failed.
            switch (gotoCard.logic)
            {
                case null:
                case "":
                case "is":
                    passCondition = propertyValue == condition;
                    break;
                case "is not":
                    passCondition = propertyValue != condition;
                    break;
                case "is greater than":
                    passCondition = int.Parse(propertyValue) > int.Parse(condition);
                    break;
                case "is less than":
                    passCondition = int.Parse(propertyValue) < int.Parse(condition);
                    break;
            }

            if (passCondition)
            {
                Debug.Log(gotoCard.label);
                var cardId = 0;
                // The label is looked up in the manifest's CardIndexMap, not in the labelToIndex
                // that the dialogue and jump cards use.
                if (gameState.datastore.manifestData.CardIndexMap.TryGetValue(gotoCard.label, out cardId))
                {
                    Debug.Log("has met condition: " + cardId);
                    observer.OnNext(cardId);
                    observer.OnCompleted();
                }else
                {
                    var ex = new Exception("Unable to find index for card id: " + gotoCard.label);
                    Debug.LogException(ex);
                    // An unknown label ends the card with an error instead of a next index.
                    observer.OnError(ex);
                }
            }else
            {
                observer.OnNext(null);
                observer.OnCompleted();
            }
        }catch(Exception e)
        {
            // Also reached when a numeric test meets a value that does not parse as an integer.
            Debug.LogError(e);
            observer.OnNext(null);
            observer.OnCompleted();
        }
    }
}
