using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// The sign-in's answer: e on success, err otherwise.
/// </summary>
public class LoginEvent : GameEvent
{
    public bool Success;
    public LoginResult e;
    public PlayFabError err;
}
