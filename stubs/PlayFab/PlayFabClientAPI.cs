// Stand-in for the PlayFab client SDK (not served here): the calls PlayFabWrapper makes, answered by TitleService on a later frame.
using System.IO;
using System.Runtime.CompilerServices;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>
        /// TitleFolder and DataFolder belong to this stub alone; the SDK's PlayFabSettings has no
        /// such fields and reaches the service over the network.
        /// </summary>
        public static string TitleFolder = Environment.GetEnvironmentVariable("PLAYFAB_TITLE_FOLDER") ?? FindUp(Path.Combine("stubs", "Title"));
        public static string DataFolder = Environment.GetEnvironmentVariable("PLAYFAB_DATA_FOLDER")
            ?? Path.Combine(Path.GetTempPath(), "interactive-book-playfab");

        static string FindUp(string relative)
        {
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, relative))) return Path.Combine(dir.FullName, relative);
            return relative;
        }
    }

    /// <summary>
    /// Unlike the SDK's PlayFabError, this one has no error code or HTTP status field, so the
    /// service's code name travels only at the front of ErrorMessage.
    /// </summary>
    public class PlayFabError
    {
        public string ApiEndpoint, ErrorMessage;
        public string GenerateErrorReport() => ApiEndpoint + ": " + ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        // The service answers in the callbacks phase of the next frame; a refusal goes to the error callback.
        static void Call<TRequest, TResult>(TRequest request, Func<TRequest, TResult> serve, Action<TResult> resultCallback,
            Action<PlayFabError> errorCallback, [CallerMemberName] string api = null)
        {
            // The SDK throws when a client call other than a login comes before logging in, but
            // this stub serves every call whether or not LoginWithCustomID has run.
            UnityEngine.FrameLoop.Post(() =>
            {
                TResult result;
                try { result = serve(request); }
                catch (Exception e) when (e is TitleService.Refused || e is IOException || e is Newtonsoft.Json.JsonException)
                {
                    errorCallback?.Invoke(new PlayFabError { ApiEndpoint = "/Client/" + api, ErrorMessage = e.Message });
                    return;
                }
                resultCallback?.Invoke(result);
            });
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.Login, resultCallback, errorCallback);
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetTitleData, resultCallback, errorCallback);
        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetCatalogItems, resultCallback, errorCallback);
        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetStoreItems, resultCallback, errorCallback);
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetUserData, resultCallback, errorCallback);
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.UpdateUserData, resultCallback, errorCallback);
        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetUserReadOnlyData, resultCallback, errorCallback);
        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetUserInventory, resultCallback, errorCallback);
        public static void GetContentDownloadUrl(GetContentDownloadUrlRequest request, Action<GetContentDownloadUrlResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.GetContentDownloadUrl, resultCallback, errorCallback);
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.ExecuteCloudScript, resultCallback, errorCallback);
        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.WritePlayerEvent, resultCallback, errorCallback);
        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback)
            => Call(request, TitleService.ValidateGooglePlayPurchase, resultCallback, errorCallback);
    }
}
