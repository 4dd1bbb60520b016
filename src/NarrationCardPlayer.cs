/*
 * Shows a narration card's text. The narration box is hidden only when the next card is not
 * narration, so a run of narration cards shares one open box.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

public class NarrationCardPlayer : CardPlayer
{
    [Inject]
    StoryRenderer storyRenderer;

    [Inject]
    AssetBundleDataStore datastore;
    
    public NarrationCardPlayer() { }

    IObservable<Unit> ShouldHide(int index)
    {
        // Past the last card there is no next card, and the box closes.
        var next = index < datastore.manifestData.Cards.Count ? datastore.manifestData.Cards[index] : null;
        if (next?.GetType() != typeof(NarrationCardData))
        {
            return storyRenderer.HideNarration(0.2f);
        }

        return Observable.ReturnUnit();
    }

    public override IEnumerator RunCard(CardData card)
    {
        var narrationCard = card as NarrationCardData;
        yield return storyRenderer.ShowNarration(narrationCard.dialogue, 0.2f).ToYieldInstruction();
        // The look-ahead uses list position, this card's index plus one.
        yield return ShouldHide(card.index + 1).ToYieldInstruction();
    }
}
