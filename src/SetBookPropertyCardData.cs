/// <summary>
/// Card setting a named book property to a value.
/// </summary>
public class SetBookPropertyCardData : CardData {
    public string name;
    public string value;
}
