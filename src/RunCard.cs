/// <summary>
/// A card of the chapter starts; index is its place in the manifest's cards.
/// </summary>
public class RunCard : GameEvent
{
    public BookData book;
    public RuntimeChapterData chapter;
    public string cardId;
    public int index;
}
