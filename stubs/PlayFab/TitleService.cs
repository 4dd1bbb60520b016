// Stand-in for the title's PlayFab service and its cloud script (not served here): the title folder and the reader's data file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    /// <summary>
    /// Each call reads the title's title.json and the reader's player.json afresh, and writes the data file
    /// back after a change, so the settings may change between runs and progress survives a restart.
    /// </summary>
    public static class TitleService
    {
        public class Refused : Exception { public Refused(string message) : base(message) { } }

        class Title
        {
            public Dictionary<string, JToken> titleData = new Dictionary<string, JToken>();
            public List<CatalogItem> catalog = new List<CatalogItem>();
            public Dictionary<string, List<StoreItem>> stores = new Dictionary<string, List<StoreItem>>();
            public Dictionary<string, int> startingBalances = new Dictionary<string, int>();
        }

        class Account
        {
            public string CustomId, PlayFabId;
            public uint DataVersion;
            public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            public List<string> Completed = new List<string>();
            public Dictionary<string, int> Restarts = new Dictionary<string, int>();
        }

        static string TitleFolder => Path.GetFullPath(PlayFabSettings.TitleFolder);
        static string DataFile => Path.Combine(PlayFabSettings.DataFolder, "player.json");

        static Title LoadTitle()
        {
            var file = Path.Combine(TitleFolder, "title.json");
            if (!File.Exists(file)) throw new Refused("TitleNotFound: no title.json in " + TitleFolder);
            return JsonConvert.DeserializeObject<Title>(File.ReadAllText(file));
        }

        // A missing data file is a new account with the title's starting balances.
        static Account LoadAccount()
        {
            if (File.Exists(DataFile)) return JsonConvert.DeserializeObject<Account>(File.ReadAllText(DataFile));
            return new Account { VirtualCurrency = new Dictionary<string, int>(LoadTitle().startingBalances) };
        }

        static void Save(Account account)
        {
            Directory.CreateDirectory(PlayFabSettings.DataFolder);
            File.WriteAllText(DataFile, JsonConvert.SerializeObject(account, Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        static Dictionary<string, UserDataRecord> Pick(Dictionary<string, UserDataRecord> data, List<string> keys) =>
            data.Where(kv => keys == null || keys.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);

        public static LoginResult Login(LoginWithCustomIDRequest request)
        {
            if (string.IsNullOrEmpty(request.CustomId)) throw new Refused("InvalidParams: CustomId is required");
            LoadTitle();
            var account = LoadAccount();
            if (account.PlayFabId == null && !request.CreateAccount) throw new Refused("AccountNotFound: " + request.CustomId);
            // One data file holds one account, so a later login with another CustomId gets the
            // same account and keeps the first CustomId, where the service keeps an account per
            // custom ID.
            account.CustomId ??= request.CustomId;
            // The PlayFabId comes from a hash of the first CustomId, so it is the same on every
            // run instead of being assigned by the service.
            account.PlayFabId ??= ((uint)request.CustomId.Aggregate(17, (h, c) => h * 31 + c)).ToString("X8");
            Save(account);
            return new LoginResult { PlayFabId = account.PlayFabId };
        }

        // Title data values are strings; JSON written as an object is handed out as its text, {title} as the folder's path.
        public static GetTitleDataResult GetTitleData(GetTitleDataRequest request) => new GetTitleDataResult
        {
            Data = LoadTitle().titleData.Where(kv => request.Keys == null || request.Keys.Contains(kv.Key)).ToDictionary(kv => kv.Key,
                kv => (kv.Value.Type == JTokenType.String ? (string)kv.Value : kv.Value.ToString(Formatting.None)).Replace("{title}", TitleFolder))
        };

        public static GetCatalogItemsResult GetCatalogItems(GetCatalogItemsRequest request) => new GetCatalogItemsResult { Catalog = LoadTitle().catalog };

        public static GetStoreItemsResult GetStoreItems(GetStoreItemsRequest request) =>
            LoadTitle().stores.TryGetValue(request.StoreId ?? "", out var store)
                ? new GetStoreItemsResult { Store = store }
                : throw new Refused("StoreNotFound: " + request.StoreId);

        // As PlayFab: data newer than IfChangedFromDataVersion, else none.
        public static GetUserDataResult GetUserData(GetUserDataRequest request)
        {
            var account = LoadAccount();
            var changed = request.IfChangedFromDataVersion == null || account.DataVersion > request.IfChangedFromDataVersion;
            return new GetUserDataResult
            {
                Data = changed ? Pick(account.UserData, request.Keys) : new Dictionary<string, UserDataRecord>(),
                DataVersion = account.DataVersion
            };
        }

        public static UpdateUserDataResult UpdateUserData(UpdateUserDataRequest request)
        {
            var account = LoadAccount();
            foreach (var kv in request.Data ?? new Dictionary<string, string>())
                account.UserData[kv.Key] = new UserDataRecord { Value = kv.Value };
            account.DataVersion++;
            Save(account);
            return new UpdateUserDataResult { DataVersion = account.DataVersion };
        }

        public static GetUserDataResult GetUserReadOnlyData(GetUserDataRequest request)
        {
            var account = LoadAccount();
            // IfChangedFromDataVersion is ignored here and the read-only data always comes back,
            // whereas the service applies it to this call as it does to GetUserData.
            return new GetUserDataResult { Data = Pick(account.ReadOnlyData, request.Keys), DataVersion = account.DataVersion };
        }

        public static GetUserInventoryResult GetUserInventory(GetUserInventoryRequest request)
        {
            var account = LoadAccount();
            return new GetUserInventoryResult
            {
                Inventory = account.Inventory,
                VirtualCurrency = account.VirtualCurrency,
                VirtualCurrencyRechargeTimes = new Dictionary<string, VirtualCurrencyRechargeTime>()
            };
        }

        public static GetContentDownloadUrlResult GetContentDownloadUrl(GetContentDownloadUrlRequest request) =>
            new GetContentDownloadUrlResult { URL = "file://" + Path.Combine(TitleFolder, request.Key) };

        /// <summary>
        /// The event is dropped and nothing is stored, unlike the service, which records it for the
        /// player.
        /// </summary>
        public static WriteEventResponse WritePlayerEvent(WriteClientPlayerEventRequest request) => new WriteEventResponse();

        public static ValidateGooglePlayPurchaseResult ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request)
        {
            string productId;
            // Only the receipt's productId is read and the Signature is never checked with Google;
            // the same receipt can be validated again to grant the item and currencies once more,
            // where the service refuses a receipt already used.
            try { productId = (string)JObject.Parse(request.ReceiptJson ?? "")["productId"]; }
            catch (JsonException) { throw new Refused("InvalidReceipt: not a Google Play receipt"); }
            var item = LoadTitle().catalog.FirstOrDefault(i => i.ItemId == productId)
                ?? throw new Refused("InvalidReceipt: no catalogue item " + productId);
            var account = LoadAccount();
            Grant(account, new ItemInstance { ItemId = item.ItemId });
            foreach (var kv in item.Bundle?.BundledVirtualCurrencies ?? new Dictionary<string, uint>())
                account.VirtualCurrency[kv.Key] = account.VirtualCurrency.GetValueOrDefault(kv.Key) + (int)kv.Value;
            Save(account);
            return new ValidateGooglePlayPurchaseResult();
        }

        static void Grant(Account account, ItemInstance item)
        {
            item.ItemInstanceId = (account.Inventory.Count + 1).ToString();
            account.Inventory.Add(item);
        }

        // The title's cloud script: functions take their FunctionParameter's fields by name.
        public static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest request)
        {
            var p = request.FunctionParameter == null ? new JObject() : JObject.FromObject(request.FunctionParameter);
            var account = LoadAccount();
            string chapterId = (string)p["ChapterId"];
            object result = null;
            // Each Refused thrown here reaches the caller's error callback, while on the service a
            // failure inside the cloud script comes back as a successful call with the script
            // error in the result.
            switch (request.FunctionName)
            {
                case "ValidateChapterToken":
                    result = FirstOrOwned(account, chapterId) ? "file://" + Path.Combine(TitleFolder, "chapters", chapterId) : "";
                    break;
                case "PurchaseChapterAccess":
                    if (FirstOrOwned(account, chapterId)) break;
                    if (account.VirtualCurrency.GetValueOrDefault("KE") < 1) throw new Refused("InsufficientFunds: a key (KE) is needed for " + chapterId);
                    account.VirtualCurrency["KE"]--;
                    Grant(account, new ItemInstance { ItemId = "ChapterAccess", CustomData = { ["ChapterId"] = chapterId } });
                    break;
                case "CompleteChapter":
                    if (!account.Completed.Contains(chapterId)) account.Completed.Add(chapterId);
                    break;
                case "RestartBook":
                    var bookId = (string)p["BookId"];
                    account.Restarts[bookId] = account.Restarts.GetValueOrDefault(bookId) + 1;
                    break;
                case "ValidateChoice":
                    // Owned, or bought now with gems (GE) and recorded as owned, or what is short.
                    var choice = (string)p["CardId"] + ":" + (string)p["ChoiceName"];
                    var owns = account.ReadOnlyData.ContainsKey(choice);
                    var price = owns ? 0 : ChoicePrice(chapterId, (string)p["CardId"], (string)p["ChoiceName"]);
                    var gems = account.VirtualCurrency.GetValueOrDefault("GE");
                    var buys = !owns && gems >= price;
                    if (buys)
                    {
                        account.VirtualCurrency["GE"] = gems - price;
                        account.ReadOnlyData[choice] = new UserDataRecord { Value = price.ToString() };
                    }
                    result = new JObject { ["ownsChoice"] = owns, ["handledPurchase"] = buys, ["amountNeeded"] = owns || buys ? 0 : price - gems };
                    break;
                default:
                    throw new Refused("CloudScriptNotFound: " + request.FunctionName);
            }
            Save(account);
            return new ExecuteCloudScriptResult { FunctionResult = result };
        }

        // A choice's price, from the chapter's manifest: the card's dialogue option by label, or its outfit choice by name.
        static int ChoicePrice(string chapterId, string cardId, string choiceName)
        {
            var file = Path.Combine(TitleFolder, "chapters", chapterId ?? "", "manifest.json");
            if (!File.Exists(file)) throw new Refused("InvalidChapter: " + chapterId);
            var card = JObject.Parse(File.ReadAllText(file))["cards"]?.FirstOrDefault(c => (string)c["id"] == cardId);
            var choice = card?["options"]?.FirstOrDefault(o => (string)o["label"] == choiceName)
                ?? card?["choices"]?.FirstOrDefault(o => (string)o["name"] == choiceName)
                ?? throw new Refused("InvalidChoice: " + cardId + ":" + choiceName);
            return (int?)choice["price"] ?? 0;
        }

        // A chapter is free when it opens its book (order from title data bookCatalogueData), or when an item grants it.
        static bool FirstOrOwned(Account account, string chapterId)
        {
            var data = LoadTitle().titleData.GetValueOrDefault("bookCatalogueData");
            if (data?.Type == JTokenType.String) data = JToken.Parse((string)data);
            var books = data?["books"]?.Children() ?? Enumerable.Empty<JToken>();
            if (!books.Any(b => b["chapters"]?.Any(c => (string)c["id"] == chapterId) == true))
                throw new Refused("InvalidChapter: " + chapterId);
            return books.Any(b => (string)b["chapters"]?.FirstOrDefault()?["id"] == chapterId)
                || account.Inventory.Any(i => i.CustomData != null && i.CustomData.GetValueOrDefault("ChapterId") == chapterId);
        }
    }
}
