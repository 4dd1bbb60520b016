using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the bundles and the backend have loaded, shared by everything that shows it: assets and
/// bundles by name, the current chapter's manifest and the book catalogue.
/// </summary>
public class AssetBundleDataStore
{
    public Dictionary<string, UnityEngine.Object> store = new Dictionary<string, UnityEngine.Object>();
    public Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
    public ManifestData manifestData;
    public BookCatalogueData catalogueData;
    // Store keys of sprites taken out of atlases; unloading a bundle does not destroy them, so they
    // are removed by key with the chapter's runtime data.
    public List<string> spriteAtlasKeys = new List<string>();
}
