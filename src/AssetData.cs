using System.Collections.Generic;

/// <summary>
/// A manifest asset: its categories (the second names its slot, e.g. "Hair") and its image files by
/// key.
/// </summary>
public class AssetData
{
    public string uid;
    public string name;
    public string[] categories;
    public Dictionary<string, FileData> files;
}
