using System.Collections;
using UniRx;
using Zenject;

/// <summary>
/// Loads a chapter's bundle into the asset store, as a coroutine.
/// </summary>
public class AssetBundleLoader
{
    [Inject] private PlayFabWrapper playfab;
    [Inject] private AssetBundleDataStore datastore;

    /// <summary>
    /// The bundle comes from the URL the chapter token gives; a refused token (an empty URL) ends in
    /// an error. An asset name already in the store keeps its asset.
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
                return ObservableWWW.LoadFromCacheOrDownload(url);
            })
            .SelectMany(assetBundle => assetBundle.LoadAllAssetsAsync().AsAsyncOperationObservable().Select(request =>
            {
                foreach (var asset in request.allAssets)
                {
                    if (!datastore.store.ContainsKey(asset.name))
                    {
                        datastore.store.Add(asset.name, asset);
                    }
                }
                datastore.bundles[assetBundle.name] = assetBundle;
                return assetBundle;
            }))
            .ToYieldInstruction();
    }
}
