/*
 * Stops the music clip the card selects. The card ends after one frame, without waiting for the
 * stop to finish.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class StopMusicCardPlayer : CardPlayer
{
    [Inject]
    private StoryRenderer storyRenderer;

    [Inject]
    private AssetBundleDataStore datastore;

    public StopMusicCardPlayer() { }

    public override IEnumerator RunCard(CardData card)
    {
        StopMusicCardData data = card as StopMusicCardData;

        storyRenderer.StopAudioClip(data.selectedMusic);

        yield return null;
    }
}
