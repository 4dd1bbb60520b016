/*
 * Builds a price table from the catalogue and store dictionaries. Each added catalogue item
 * becomes a PriceItem keyed by its item id, and each added store item with a matching id overrides
 * that entry's real and virtual prices. Resetting the catalogue clears the table. A catalogue item
 * therefore has to be added before its store item, or the store item is only logged.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;

public class StoreCatalogueData
{
    public struct PriceItem
    {
        public string ItemId;
        public Dictionary<string, uint> RealCurrencyPrices;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public List<string> Tags;
        public string Image;
        public string DisplayName;
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public ReactiveDictionary<string, CatalogItem> catalogItems;
    public ReactiveDictionary<string, StoreItem> storeItems;
    public Dictionary<string, PriceItem> finalItemPrice;

    public StoreCatalogueData()
    {
        catalogItems = new ReactiveDictionary<string, CatalogItem>();
        storeItems = new ReactiveDictionary<string, StoreItem>();
        finalItemPrice = new Dictionary<string, PriceItem>();

        catalogItems.ObserveReset().Subscribe(_ =>
        {
            Debug.Log("Reset");
            finalItemPrice.Clear();
        });

        catalogItems.ObserveAdd().Select(evt =>
        {
            return new PriceItem
            {
                ItemId = evt.Value.ItemId,
                RealCurrencyPrices = evt.Value.RealCurrencyPrices,
                VirtualCurrencyPrices = evt.Value.VirtualCurrencyPrices,
                Tags = evt.Value.Tags,
                DisplayName = evt.Value.DisplayName,
                Image = evt.Value.ItemImageUrl,
                BundledVirtualCurrencies = evt.Value.Bundle != null ? evt.Value.Bundle.BundledVirtualCurrencies : null
            };
        }).Subscribe(priceItem =>
        {
            // A second catalogue item with the same ItemId throws inside this subscription.
            if (finalItemPrice.ContainsKey(priceItem.ItemId))
            {
                throw new System.Exception("Item Id already exists in store");
            }
            finalItemPrice.Add(priceItem.ItemId, priceItem);
        });

        storeItems.ObserveAdd().Subscribe((storeItem) =>
        {
            if (!finalItemPrice.ContainsKey(storeItem.Key))
            {
                Debug.Log("No Item Found: " + storeItem.Key);
            }
            else
            {
                // PriceItem is a struct, so this takes a copy, and the changes reach the table
                // only through the write-back below.
                PriceItem priceItem = finalItemPrice[storeItem.Key];
                // A null price map keeps the catalogue's prices; for example, a store item with
                // only virtual prices keeps the catalogue's real prices.
                priceItem.RealCurrencyPrices = storeItem.Value.RealCurrencyPrices ?? priceItem.RealCurrencyPrices;
                priceItem.VirtualCurrencyPrices = storeItem.Value.VirtualCurrencyPrices ?? priceItem.VirtualCurrencyPrices;
                finalItemPrice[storeItem.Key] = priceItem;
            }
        });
    }
}
