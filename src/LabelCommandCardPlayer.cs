/// <summary>
/// Declares only an empty constructor, so label cards get CardPlayer's inherited behavior.
/// </summary>
public class LabelCommandCardPlayer : CardPlayer
{
    public LabelCommandCardPlayer() { }
}
