/// <summary>
/// The chapter reached its end.
/// </summary>
public class FinishChapter : GameEvent
{
    public BookData book;
    public RuntimeChapterData chapter;
}
