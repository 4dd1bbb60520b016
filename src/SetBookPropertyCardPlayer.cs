/*
 * Runs a book-property card by yielding a single frame and then ending.
 */
using System.Collections;
using UnityEngine;

public class SetBookPropertyCardPlayer : CardPlayer
{
    public SetBookPropertyCardPlayer() { }
    
    public override IEnumerator RunCard(CardData card)
    {
        yield return null;
    }
}
