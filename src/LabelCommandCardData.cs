/// <summary>
/// Card marking a label that other cards can jump to.
/// </summary>
public class LabelCommandCardData : CardData {
	public string label;
}
