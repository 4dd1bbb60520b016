// Stand-in for the PlayFab client SDK's models (not served here): the requests and results PlayFabWrapper and src/ use.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest { public string CustomId; public bool CreateAccount; }
    public class LoginResult { public string PlayFabId; }

    public class GetTitleDataRequest { public List<string> Keys; }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }

    public class GetCatalogItemsRequest { }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class CatalogItem
    {
        public string ItemId, DisplayName, ItemImageUrl;
        public List<string> Tags;
        public Dictionary<string, uint> VirtualCurrencyPrices, RealCurrencyPrices;
        public CatalogItemBundleInfo Bundle;
    }
    public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }

    public class GetStoreItemsRequest { public string StoreId; }
    public class GetStoreItemsResult { public List<StoreItem> Store; }
    public class StoreItem { public string ItemId; public Dictionary<string, uint> VirtualCurrencyPrices, RealCurrencyPrices; }

    public class GetUserDataRequest { public List<string> Keys; public uint? IfChangedFromDataVersion; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; public uint DataVersion; }
    public class UserDataRecord { public string Value; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { public uint DataVersion; }

    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> VirtualCurrencyRechargeTimes;
    }
    /// <summary>
    /// CustomData starts as an empty dictionary in this stub, while the SDK's ItemInstance leaves
    /// it null when the server sends no custom data.
    /// </summary>
    public class ItemInstance { public string ItemId, ItemInstanceId; public Dictionary<string, string> CustomData = new Dictionary<string, string>(); }
    public class VirtualCurrencyRechargeTime { }

    public class GetContentDownloadUrlRequest { public string Key; }
    public class GetContentDownloadUrlResult { public string URL; }

    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
    /// <summary>
    /// Unlike the SDK's result, this one has no Error field, so cloud script failures here come
    /// only through the error callback.
    /// </summary>
    public class ExecuteCloudScriptResult { public object FunctionResult; }

    public class WriteClientPlayerEventRequest { public string EventName; public Dictionary<string, object> Body; }
    public class WriteEventResponse { }

    public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson, Signature; }
    public class ValidateGooglePlayPurchaseResult { }
}
