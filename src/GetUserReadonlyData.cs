using PlayFab.ClientModels;

/// <summary>
/// The reader's read-only data; e is null when the fetch failed.
/// </summary>
public class GetUserReadonlyData : GameEvent
{
    public GetUserDataResult e;
}
