/*
 * Keeps reactive copies of the player's PlayFab inventory, currency balances, recharge times and
 * read-only user data, filled from the wrapper's event streams. Each successful inventory event
 * clears the three inventory collections and refills them, so their subscribers see a clear and
 * then one add per entry. Read-only data is merged key by key and never cleared.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;


public class RuntimePlayerData
{
    public ReactiveCollection<ItemInstance> inventory;
    public ReactiveDictionary<string, VirtualCurrencyRechargeTime> rechargeTimes;
    public ReactiveDictionary<string, int> virtualCurrency;
    public Dictionary<string, UserDataRecord> readOnlyData;

    public RuntimePlayerData(PlayFabWrapper playfab)
    {
        inventory = new ReactiveCollection<ItemInstance>();
        readOnlyData = new Dictionary<string, UserDataRecord>();
        rechargeTimes = new ReactiveDictionary<string, VirtualCurrencyRechargeTime>();
        virtualCurrency = new ReactiveDictionary<string, int>();

        // Select is used only for its side effects; the trailing Subscribe is what makes the
        // handler run.
        playfab.EventStream<GetUserInventoryEvent>()
            .Where(e => e.Success)
            .Select((e) =>
            {
                // clear inventory
                inventory.Clear();
                rechargeTimes.Clear();
                virtualCurrency.Clear();

                Debug.Log("Get User Inventory");

                // Each Aggregate is seeded with the existing collection and adds into it, so the
                // same instances stay in place for anyone observing them.
                e.e.Inventory
                    .ToObservable()
                    .Aggregate(inventory, (acc, item) =>
                    {
                        acc.Add(item);
                        return acc;
                    })
                    .Subscribe();

                e.e.VirtualCurrency
                    .ToObservable()
                    .Aggregate(virtualCurrency, (acc, kvp) =>
                    {
                        Debug.Log("add to virtual currency");
                        // Add throws on a repeated key, which cannot happen here because the
                        // dictionary was cleared just above.
                        acc.Add(kvp.Key, kvp.Value);
                        return acc;
                    })
                    .Subscribe();

                e.e.VirtualCurrencyRechargeTimes
                    .ToObservable()
                    .Aggregate(rechargeTimes, (acc, kvp) =>
                    {
                        acc.Add(kvp.Key, kvp.Value);
                        return acc;
                    })
                    .Subscribe();

                return e.e;
            })
            .Subscribe();


        playfab.EventStream<GetUserReadonlyData>()
        .Where(e => e.e != null)
        .Subscribe(result =>
        {
            foreach (var item in result.e.Data)
            {
                // Indexer assignment overwrites keys from earlier events, so later data updates
                // existing values.
                readOnlyData[item.Key] = item.Value;
            }
        });
    }
}
