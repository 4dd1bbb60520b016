/*
 * Tests store price merging, Google Play receipt parsing and the event bus without starting a
 * game. The catalogue test fills StoreCatalogueData's catalogue and store dictionaries, then reads
 * the merged finalItemPrice. Debug output is captured through the Logged event and unhooked in
 * finally, so a failed assertion does not leave the handler attached. The receipt test nests JSON
 * strings inside JSON strings, so the parser must decode each level. The bus test covers listener
 * order, removal and null events, then GameEventMessengerWrapper's streams.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;

public class RulesShopTests
{
    static Dictionary<string, uint> Price(string currency, uint amount) { return new Dictionary<string, uint> { [currency] = amount }; }

    [Fact]
    public void StoreCatalogue_StorePricesOverrideOnlyTheCurrenciesTheySet_UnknownItemsAreDropped_AndAResetEmptiesIt()
    {
        var log = new List<string>();
        Debug.Logged += log.Add;
        try
        {
            var data = new StoreCatalogueData();
            data.catalogItems.Add("gems_50", new CatalogItem { ItemId = "gems_50", DisplayName = "50 Gems", RealCurrencyPrices = Price("RM", 199),
                VirtualCurrencyPrices = Price("KE", 2), Bundle = new CatalogItemBundleInfo { BundledVirtualCurrencies = Price("GE", 50) } });
            data.catalogItems.Add("hat", new CatalogItem { ItemId = "hat", RealCurrencyPrices = Price("RM", 99), VirtualCurrencyPrices = Price("GE", 5) });
            data.storeItems.Add("gems_50", new StoreItem { ItemId = "gems_50", RealCurrencyPrices = Price("RM", 149) });
            data.storeItems.Add("hat", new StoreItem { ItemId = "hat", VirtualCurrencyPrices = Price("GE", 3) });
            data.storeItems.Add("ghost", new StoreItem { ItemId = "ghost", RealCurrencyPrices = Price("RM", 1) });

            // The store entry sets only RM, so 149 replaces the catalogue's 199, while KE 2, the
            // GE 50 bundle and the display name come from the catalogue.
            var gems = data.finalItemPrice["gems_50"];
            Assert.Equal(149u, gems.RealCurrencyPrices["RM"]);
            Assert.Equal(2u, gems.VirtualCurrencyPrices["KE"]);
            Assert.Equal(50u, gems.BundledVirtualCurrencies["GE"]);
            Assert.Equal("50 Gems", gems.DisplayName);
            // Here the store sets only GE, so 3 replaces 5 while RM 99 is kept; no bundle in the
            // catalogue leaves BundledVirtualCurrencies null.
            var hat = data.finalItemPrice["hat"];
            Assert.Null(hat.BundledVirtualCurrencies);
            Assert.Equal(99u, hat.RealCurrencyPrices["RM"]);
            Assert.Equal(3u, hat.VirtualCurrencyPrices["GE"]);
            // A store item with no catalogue entry is left out and logged.
            Assert.False(data.finalItemPrice.ContainsKey("ghost"));
            Assert.Contains("[log] No Item Found: ghost", log);

            // finalItemPrice follows the catalogue's current contents, so clearing the catalogue
            // empties it.
            data.catalogItems.Clear();
            Assert.Empty(data.finalItemPrice);
        }
        finally { Debug.Logged -= log.Add; }
    }

    [Fact]
    public void GooglePurchase_ReadsEachNestedReceiptString_AndKeepsThePurchaseJsonVerbatimForTheService()
    {
        const string json = "{\"orderId\":\"GPA.1\",\"packageName\":\"com.book\",\"productId\":\"gems_50\",\"purchaseTime\":1700000000000,\"purchaseState\":0,\"purchaseToken\":\"tok\",\"autoRenewing\":false}";
        // The purchase JSON is embedded as a string inside the payload, and the payload as a
        // string inside the outer object.
        var payload = JsonConvert.SerializeObject(new { json, signature = "c2ln", skuDetails = "{}" });
        var purchase = GooglePurchase.FromJson(JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = "GPA.1", Payload = payload }));

        Assert.Equal("GooglePlay", purchase.Store);
        Assert.Equal("GPA.1", purchase.TransactionID);
        // The purchase JSON must come back exactly as given as well as parsed into JsonData.
        Assert.Equal(json, purchase.PayloadData.json);
        Assert.Equal("c2ln", purchase.PayloadData.signature);
        Assert.Equal("gems_50", purchase.PayloadData.JsonData.productId);
        Assert.Equal("tok", purchase.PayloadData.JsonData.purchaseToken);
        Assert.Equal(1700000000000L, purchase.PayloadData.JsonData.purchaseTime);
    }

    [Fact]
    public void EventBus_EqualPrioritiesKeepTheirOrder_EventTypesAreApart_RemovalIsOneAtATime_AndAMidRaiseSubscriberWaitsForTheNext()
    {
        var bus = new EventMessenger();
        var ran = new List<string>();
        EventMessenger.EventDelegate<HomeButtonEvent> twice = e => ran.Add("twice");
        bus.AddListener<HomeButtonEvent>(e => ran.Add("a"));
        bus.AddListener(twice);
        // The same delegate is added twice, and the single removal below takes away only one copy,
        // so "twice" still runs once.
        bus.AddListener(twice);
        bus.AddListener<HomeButtonEvent>(e => ran.Add("b"));
        // A highest-priority listener for another event type is not run by a HomeButtonEvent
        // raise.
        bus.AddListener<StartChapter>(e => ran.Add("start"), EventMessenger.Priority.highest);
        bus.RemoveListener(twice);
        // Removing a listener that was never added, for a type with no listeners, raises no error.
        bus.RemoveListener<RunCard>(e => { });
        bus.Raise(new HomeButtonEvent());
        // Listeners of equal priority run in the order they were added.
        Assert.Equal("a twice b", string.Join(" ", ran));
        Assert.Throws<ArgumentNullException>(() => bus.Raise<HomeButtonEvent>(null));

        var events = new GameEventMessengerWrapper(new EventMessenger());
        var heard = 0;
        IDisposable late = null;
        // While the first delivery runs, its handler subscribes a second handler, exactly once
        // thanks to ??=.
        using (events.EventStream<HomeButtonEvent>().Subscribe(_ => late ??= events.EventStream<HomeButtonEvent>().Subscribe(__ => heard++)))
        {
            events.PauseEvent();
            Assert.Equal(0, heard);
            // Each PauseEvent call delivers a HomeButtonEvent here; the late handler missed the
            // delivery during which it joined and hears only this one.
            events.PauseEvent();
            Assert.Equal(1, heard);
        }
        // The late subscription outlives the using block, so it is disposed separately.
        late.Dispose();
    }
}
