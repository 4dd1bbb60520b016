/*
 * Parses a store purchase receipt in which nested objects arrive as JSON strings.
 * GooglePurchase.Payload is decoded into PayloadData, and then PayloadData.json is decoded into
 * JsonData.
 */
using UnityEngine;

public class JsonData
{
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;
    public int purchaseState;
    public string purchaseToken;
}

public class PayloadData
{
    public JsonData JsonData;

    public string signature;

    public string json;

    public static PayloadData FromJson(string json)
    {
        var payload = JsonUtility.FromJson<PayloadData>(json);
        // The inner object comes as text in json, so it is parsed in a second step and stored
        // here.
        payload.JsonData = JsonUtility.FromJson<JsonData>(payload.json);
        return payload;
    }
}

public class GooglePurchase
{
    public PayloadData PayloadData;

    public string Store;
    public string TransactionID;

    public string Payload;

    public static GooglePurchase FromJson(string json)
    {
        var p = JsonUtility.FromJson<GooglePurchase>(json);
        p.PayloadData = PayloadData.FromJson(p.Payload);
        return p;
    }
}
