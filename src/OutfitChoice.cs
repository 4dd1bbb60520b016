/// <summary>
/// An outfit was chosen on the card cardId; choiceName is the outfit's name.
/// </summary>
public class OutfitChoice : GameEvent
{
    public BookData book;
    public string cardId;
    public CharacterData character;
    public string choiceName;
}
