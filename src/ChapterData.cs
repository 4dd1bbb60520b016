/// <summary>
/// One chapter's id, with placeholder text when description or name is absent.
/// </summary>
public class ChapterData {
	public string id;
	public string description = "no description";
	public string name = "no name";
}
