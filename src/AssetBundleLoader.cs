using System.Collections;
using UniRx;
using Zenject;

/// <summary>
/// Loads a chapter's bundle into the asset store, as a coroutine.
/// </summary>
public class AssetBundleLoader
{
    [Inject] private PlayFabWrapper playfab;
    [Inject] private DataPipeline dataPipeline;

    /// <summary>
    /// The bundle comes from the URL the chapter token gives; a refused token (an empty URL) ends in
    /// an error.
    /// </summary>
    public IEnumerator LoadAssets(string chapterId)
    {
        yield return playfab.ValidateChapterToken(chapterId)
            .SelectMany(url =>
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new Exception("No bundle for chapter: " + chapterId);
                }
                return dataPipeline.LoadAssetBundleFromURL(url);
            })
            .ToYieldInstruction();
    }
}
