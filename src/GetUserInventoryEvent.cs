/*
 * The inventory fetch's answer, as FetchUserInventory raises it.
 */
using PlayFab.ClientModels;

public class GetUserInventoryEvent : GameEvent
{
    public bool Success;
    /// <summary>
    /// Null when Success is false.
    /// </summary>
    public GetUserInventoryResult e;
}
