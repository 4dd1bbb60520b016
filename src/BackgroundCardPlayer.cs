/*
 * Plays a background card: when the card's asset id is in the asset store, it sets up the
 * background image from the stored asset, shows it and animates it to the card's position and
 * scale. Skipping applies the same setup immediately.
 */
using System.Collections;
using UniRx;
using Zenject;

public class BackgroundCardPlayer : CardPlayer {
    [Inject] private AssetBundleDataStore datastore;
    [Inject] private StoryRenderer storyRenderer;

    public override IEnumerator RunCard(CardData card) {
        BackgroundCardData backgroundCard = card as BackgroundCardData;
        UnityEngine.Debug.Log(backgroundCard.assetId);
        // If the asset id is missing from the store, the card only yields one frame, so it still
        // completes and the story moves on.
        if (datastore.store.ContainsKey(backgroundCard.assetId))
        {
            storyRenderer.SetupBackgroundImage(backgroundCard.assetId, datastore.store[backgroundCard.assetId], backgroundCard.scale, backgroundCard.normalizedX, backgroundCard.normalizedY);
            storyRenderer.ShowBackgroundImage(backgroundCard.assetId, false);
            // The move observable is turned into a yield instruction, so the base Run waits the
            // card's duration before it emits the next index.
            yield return storyRenderer.MoveBackground(backgroundCard.assetId, backgroundCard.normalizedX, backgroundCard.normalizedY, backgroundCard.scale, backgroundCard.duration).ToYieldInstruction();
            
        }
        else
        {
            yield return null;
        }
    }

    public override void SkipBehavior(CardData card) {
        BackgroundCardData backgroundCard = card as BackgroundCardData;
        if (datastore.store.ContainsKey(backgroundCard.assetId))
        {
            storyRenderer.SetupBackgroundImage(backgroundCard.assetId, datastore.store[backgroundCard.assetId], backgroundCard.scale, backgroundCard.normalizedX, backgroundCard.normalizedY);
            storyRenderer.ShowBackgroundImage(backgroundCard.assetId, true);
            storyRenderer.MoveBackground(backgroundCard.assetId, backgroundCard.normalizedX, backgroundCard.normalizedY, backgroundCard.scale, 0f).Subscribe();
        }
    }
}
