/// <summary>
/// Card holding a wait duration.
/// </summary>
public class WaitCardData : CardData {
	public float duration;
}
