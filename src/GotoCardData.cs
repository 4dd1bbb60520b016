/// <summary>
/// Card holding a property, label, logic and condition for a jump.
/// </summary>
public class GotoCardData : CardData {
    public string property;
    public string label;
    public string logic;
    public string condition;
}
