using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using System;
using UniRx;
using Zenject;

/// <summary>
/// Exists to log the user into PlayFab.  This makes calls for the user to access their data.
/// </summary>
public class PlayFabLogin : MonoBehaviour
{

    [Inject]
    PlayFabWrapper playfab;

    /// <summary>
    /// Subscribes in Start, so the wrapper is already injected by then.
    /// </summary>
    public void Start() {
      playfab.EventStream<LoginEvent>()
             .Subscribe(OnLoginSuccess);
    }


    private void OnLoginSuccess(LoginEvent result)
    {
        // A login event carries either a result (e) or an error (err), depending on Success.
        if (result.Success)
        {
            Debug.Log("Logged In: " + result.e.PlayFabId);
        }
        else {
            Debug.LogError(result.err.GenerateErrorReport());
        }
    }



}
