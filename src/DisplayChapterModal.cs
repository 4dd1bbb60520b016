/// <summary>
/// The book's chapter picker is to be shown.
/// </summary>
public class DisplayChapterModal : GameEvent
{
    public BookData book;
}
