/// <summary>
/// A dialogue option was chosen on the card cardId; choice is the label it jumps to.
/// </summary>
public class ChapterChoice : GameEvent
{
    public BookData book;
    public RuntimeChapterData chapter;
    public string cardId;
    public string choice;
}
