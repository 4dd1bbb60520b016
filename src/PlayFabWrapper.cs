using System.Collections.Generic;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;

/// <summary>
/// The game's one way to PlayFab: signs in when made, and wraps each client call as an observable
/// that emits the answer once and completes, or fails with the error report. Sign-in and inventory
/// answers are raised as events on its own messenger.
/// </summary>
public class PlayFabWrapper
{
    private readonly EventMessenger messenger = new EventMessenger();

    public PlayFabWrapper()
    {
        // The answer comes on a later frame, so listeners subscribed in Start still hear it.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest() {
            CustomId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = true
        },
        result => messenger.Raise(new LoginEvent() { Success = true, e = result }),
        error => messenger.Raise(new LoginEvent() { Success = false, err = error }));
    }

    public IObservable<T> EventStream<T>() where T : GameEvent
    {
        return Observable.Create<T>(observer => {
            EventMessenger.EventDelegate<T> listener = observer.OnNext;
            messenger.AddListener(listener);
            return Disposable.Create(() => messenger.RemoveListener(listener));
        });
    }

    private static IObservable<TResult> Call<TResult>(Action<Action<TResult>, Action<PlayFabError>> call)
    {
        return Observable.Create<TResult>(observer => {
            call(result => {
                observer.OnNext(result);
                observer.OnCompleted();
            }, error => observer.OnError(new Exception(error.GenerateErrorReport())));
            return Disposable.Empty;
        });
    }

    /// <summary>
    /// A body that is not a dictionary, as the reader's name, is sent under "value".
    /// </summary>
    public IObservable<WriteEventResponse> WritePlayerEvent(string eventName, object body = null)
    {
        var data = body as Dictionary<string, object>
                   ?? (body == null ? null : new Dictionary<string, object>() { { "value", body } });
        return Call<WriteEventResponse>((ok, fail) => PlayFabClientAPI.WritePlayerEvent(
            new WriteClientPlayerEventRequest() { EventName = eventName, Body = data }, ok, fail));
    }

    public IObservable<UpdateUserDataResult> SendUpdateUserData(Dictionary<string, string> data)
    {
        return Call<UpdateUserDataResult>((ok, fail) => PlayFabClientAPI.UpdateUserData(
            new UpdateUserDataRequest() { Data = data }, ok, fail));
    }

    public IObservable<GetUserDataResult> GetUserData(List<string> keys, uint? version = null)
    {
        return Call<GetUserDataResult>((ok, fail) => PlayFabClientAPI.GetUserData(
            new GetUserDataRequest() { Keys = keys, IfChangedFromDataVersion = version }, ok, fail));
    }

    public IObservable<GetTitleDataResult> GetTitleData(List<string> keys)
    {
        return Call<GetTitleDataResult>((ok, fail) => PlayFabClientAPI.GetTitleData(
            new GetTitleDataRequest() { Keys = keys }, ok, fail));
    }

    public IObservable<GetCatalogItemsResult> GetCatalog()
    {
        return Call<GetCatalogItemsResult>((ok, fail) => PlayFabClientAPI.GetCatalogItems(
            new GetCatalogItemsRequest(), ok, fail));
    }

    public IObservable<GetStoreItemsResult> GetStoreItems(string storeId)
    {
        return Call<GetStoreItemsResult>((ok, fail) => PlayFabClientAPI.GetStoreItems(
            new GetStoreItemsRequest() { StoreId = storeId }, ok, fail));
    }

    public IObservable<string> GetDownloadUrl(string key)
    {
        return Call<GetContentDownloadUrlResult>((ok, fail) => PlayFabClientAPI.GetContentDownloadUrl(
            new GetContentDownloadUrlRequest() { Key = key }, ok, fail))
            .Select(result => result.URL);
    }

    public IObservable<GetUserInventoryResult> GetUserInventory()
    {
        return Call<GetUserInventoryResult>((ok, fail) => PlayFabClientAPI.GetUserInventory(
            new GetUserInventoryRequest(), ok, fail));
    }

    /// <summary>
    /// Fetches the inventory and the read-only data, and raises each answer as an event for
    /// RuntimePlayerData; nothing is returned to wait on.
    /// </summary>
    public void FetchUserInventory()
    {
        GetUserInventory().Subscribe(
            result => messenger.Raise(new GetUserInventoryEvent() { Success = true, e = result }),
            error => {
                Debug.LogError(error.Message);
                messenger.Raise(new GetUserInventoryEvent() { Success = false });
            });

        Call<GetUserDataResult>((ok, fail) => PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), ok, fail))
            .Subscribe(
                result => messenger.Raise(new GetUserReadonlyData() { e = result }),
                error => {
                    Debug.LogError(error.Message);
                    messenger.Raise(new GetUserReadonlyData());
                });
    }

    /// <summary>
    /// A paid app-store receipt: receiptJson and signature as GooglePurchase.PayloadData holds them.
    /// </summary>
    public IObservable<ValidateGooglePlayPurchaseResult> ValidateGooglePlayPurchase(string receiptJson, string signature)
    {
        return Call<ValidateGooglePlayPurchaseResult>((ok, fail) => PlayFabClientAPI.ValidateGooglePlayPurchase(
            new ValidateGooglePlayPurchaseRequest() { ReceiptJson = receiptJson, Signature = signature }, ok, fail));
    }

    private static IObservable<string> ExecuteCloudScript(string functionName, object parameter)
    {
        return Call<ExecuteCloudScriptResult>((ok, fail) => PlayFabClientAPI.ExecuteCloudScript(
            new ExecuteCloudScriptRequest() { FunctionName = functionName, FunctionParameter = parameter }, ok, fail))
            .Select(result => Convert.ToString(result.FunctionResult));
    }

    /// <summary>
    /// Emits the chapter bundle's URL, or an empty string when the reader may not open the chapter.
    /// </summary>
    public IObservable<string> ValidateChapterToken(string chapterId)
    {
        return ExecuteCloudScript("ValidateChapterToken", new { ChapterId = chapterId });
    }

    /// <summary>
    /// Free for a book's first chapter or an owned one, otherwise spends a key (fails without
    /// one). The inventory is fetched again afterwards, so keys and owned chapters follow.
    /// </summary>
    public IObservable<Unit> PurchaseChapterAccess(string chapterId)
    {
        return ExecuteCloudScript("PurchaseChapterAccess", new { ChapterId = chapterId })
            .Do(_ => FetchUserInventory())
            .Select(_ => Unit.Default);
    }

    public IObservable<Unit> CompleteChapter(string chapterId)
    {
        return ExecuteCloudScript("CompleteChapter", new { ChapterId = chapterId }).Select(_ => Unit.Default);
    }

    public IObservable<Unit> RestartBook(BookData book)
    {
        return ExecuteCloudScript("RestartBook", new { BookId = book.id }).Select(_ => Unit.Default);
    }

    public IObservable<ValidateChoiceData> ValidateChoice(string bookId, string chapterId, string cardId, string choiceName)
    {
        return ExecuteCloudScript("ValidateChoice", new {
            BookId = bookId,
            ChapterId = chapterId,
            CardId = cardId,
            ChoiceName = choiceName
        }).Select(json => JsonConvert.DeserializeObject<ValidateChoiceData>(json));
    }
}
