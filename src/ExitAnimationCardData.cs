/// <summary>
/// Card naming a character and the direction it exits toward.
/// </summary>
public class ExitAnimationCardData : CardData {
	public string character;
	public string direction;
}
