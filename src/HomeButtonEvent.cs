/// <summary>
/// The reader asked to go home: play stops and open pickers close.
/// </summary>
public class HomeButtonEvent : GameEvent
{
}
