/*
 * Hides the background image the card selects. The card ends only when the hide has finished.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

public class RemoveImageCardPlayer : CardPlayer
{
    [Inject]
    StoryRenderer storyRenderer;

    public RemoveImageCardPlayer() { }

    public override IEnumerator RunCard(CardData card)
    {
        var data = card as RemoveImageCardData;
        yield return storyRenderer.HideBackgroundImage(data.selectedBackground).ToYieldInstruction();
    }

    
}
