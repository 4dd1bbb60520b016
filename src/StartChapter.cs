/// <summary>
/// A chapter starts from its first card.
/// </summary>
public class StartChapter : GameEvent
{
    public BookData book;
    public RuntimeChapterData chapter;
}
