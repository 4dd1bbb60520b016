/// <summary>
/// Card holding the label it jumps to.
/// </summary>
public class JumpCommandCardData : CardData {
	public string label;
}
