/// <summary>
/// Card playing a music asset, optionally looping.
/// </summary>
public class PlayMusicCardData : CardData {
	public string assetId;
    public bool loop;
}
