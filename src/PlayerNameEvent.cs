/// <summary>
/// The reader named the player character.
/// </summary>
public class PlayerNameEvent : GameEvent
{
    public BookData book;
    public string name;
}
