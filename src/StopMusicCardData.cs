/// <summary>
/// Card naming the music to stop.
/// </summary>
public class StopMusicCardData : CardData {
    public string selectedMusic;
}
