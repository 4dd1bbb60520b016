/// <summary>
/// Card holding narration text and where it is placed.
/// </summary>
public class NarrationCardData : CardData {
    public string dialogue;
	public string position;
}
