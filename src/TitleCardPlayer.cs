/*
 * Shows a title card's text through the narration display. The display is hidden only when the
 * next card in the list is not another title card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

public class TitleCardPlayer : CardPlayer
{
    [Inject]
    StoryRenderer storyRenderer;

    [Inject]
    AssetBundleDataStore datastore;

    public TitleCardPlayer() { }

    IObservable<Unit> ShouldHide(int index)
    {
        var next = index < datastore.manifestData.Cards.Count ? datastore.manifestData.Cards[index] : null;
        // A title followed by narration still hides the box, since only title cards keep it open.
        if (next?.GetType() != typeof(TitleCardData))
        {
            return storyRenderer.HideNarration(0.2f);
        }

        return Observable.ReturnUnit();
    }

    public override IEnumerator RunCard(CardData card)
    {
        var titleCard = card as TitleCardData;
        yield return storyRenderer.ShowNarration(titleCard.title, 0.2f).ToYieldInstruction();
        yield return ShouldHide(card.index + 1).ToYieldInstruction();
    }
}
