/// <summary>
/// Fields of one story choice, kept in the manifest's choices list.
/// </summary>
public class BaseChoiceData {
    public string id;
    public string jumpTo;
    public string price;
}
