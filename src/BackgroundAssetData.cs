/// <summary>
/// A background asset by name and download url.
/// </summary>
public class BackgroundAssetData {
	public string name;
	public string url;
}
