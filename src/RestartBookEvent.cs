/// <summary>
/// The reader confirmed restarting the book from its first chapter.
/// </summary>
public class RestartBookEvent : GameEvent
{
    public BookData book;
}
