using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class PurchaseScreenUI : MonoBehaviour {
    public PurchaseItemButtonUI itemTemplate;
    public Button closeButton;

    [Inject]
    PlayFabWrapper playFab;

    StoreCatalogueData storeData;

    readonly List<GameObject> itemInstances = new List<GameObject>();

    void Awake() {
        this.closeButton.OnClickAsObservable().Subscribe(_ => Hide());
    }

    public void Setup(StoreCatalogueData data) {
        this.storeData = data;
    }

    /// <summary>
    /// A row per store item that bundles keys (KE) or gems (GE), with its real-money price in
    /// cents ("RM").
    /// </summary>
    public void Show(bool keys) {
        ClearItems();
        this.gameObject.SetActive(true);
        this.itemTemplate.gameObject.SetActive(false);
        var currency = keys ? "KE" : "GE";
        foreach (var item in storeData.finalItemPrice.Values) {
            if (item.BundledVirtualCurrencies == null || !item.BundledVirtualCurrencies.ContainsKey(currency)) {
                continue;
            }
            uint cents = 0;
            item.RealCurrencyPrices?.TryGetValue("RM", out cents);
            var row = Instantiate(this.itemTemplate, this.itemTemplate.transform.parent);
            row.gameObject.SetActive(true);
            row.Setup(item.DisplayName, "$" + (cents / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            itemInstances.Add(row.gameObject);
            var itemId = item.ItemId;
            row.GetComponent<Button>().OnClickAsObservable().Subscribe(_ => Buy(itemId));
        }
    }

    public void Hide() {
        ClearItems();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The app store answers on a later frame. Only a paid receipt is validated with the server,
    /// which grants the item; the inventory is then fetched again so balances follow.
    /// </summary>
    void Buy(string itemId) {
        AppStore.InitiatePurchase(itemId, product => {
            var purchase = GooglePurchase.FromJson(product.receipt);
            playFab.ValidateGooglePlayPurchase(purchase.PayloadData.json, purchase.PayloadData.signature)
                .Subscribe(_result => {
                    Debug.Log("Purchase validated: " + purchase.PayloadData.JsonData.productId);
                    playFab.FetchUserInventory();
                }, err => Debug.LogError(err));
        }, (productId, reason) => {
            Debug.Log("Purchase not paid, nothing granted: " + productId + " " + reason);
        });
    }

    void ClearItems() {
        foreach (var itemInstance in itemInstances) {
            Destroy(itemInstance);
        }
        itemInstances.Clear();
    }
}
