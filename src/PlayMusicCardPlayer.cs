/*
 * Starts the audio clip stored under the card's asset id, looping it if the card says so. The card
 * ends after one frame, without waiting for playback.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class PlayMusicCardPlayer : CardPlayer
{
    [Inject]
    private StoryRenderer storyRenderer;

    [Inject]
    private AssetBundleDataStore datastore;

    public PlayMusicCardPlayer() { }

    public override IEnumerator RunCard(CardData card)
    {
        PlayMusicCardData data = card as PlayMusicCardData;

        // The stored object must be an AudioClip, or this cast throws.
        var clip = (AudioClip)datastore.store[data.assetId];

        storyRenderer.PlayAudioClip(data.assetId, clip, data.loop);

        yield return null;
    }
}
