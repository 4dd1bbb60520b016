/*
 * Runs an exit-animation card by yielding one frame, then ending.
 */
using System.Collections;
using UnityEngine;

public class ExitAnimationCardPlayer : CardPlayer
{
    public ExitAnimationCardPlayer(){}

    public override IEnumerator RunCard(CardData card)
    {
        yield return null;
    }
}
