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

    /// <summary>
    /// Keeps the narration box open when the next card is narration too, so runs of narration do
    /// not flicker.
    /// </summary>
    IObservable<Unit> ShouldHide(int index)
    {
        // The next index must exist; a narration card at the very end would throw here.
        var next = datastore.manifestData.Cards[index];
        if (next.GetType() != typeof(NarrationCardData))
        {
            return storyRenderer.HideNarration(0.2f);
        }

        return Observable.ReturnUnit();
    }

    public override IEnumerator RunCard(CardData card)
    {
        var narrationCard = card as NarrationCardData;
        yield return storyRenderer.ShowNarration(narrationCard.dialogue, 0.2f).ToYieldInstruction();
        yield return ShouldHide(card.index + 1).ToYieldInstruction();
    }
}
