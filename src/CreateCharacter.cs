/// <summary>
/// The player character was created or changed; it is already on the book's runtime data.
/// </summary>
public class CreateCharacter : GameEvent
{
    public BookData book;
    public CharacterData character;
}
