// Stand-in for the app store behind Unity IAP (not served here): a purchase answers unpaid unless a test sets Pays.
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public class Product { public string id; public string receipt; }

    public enum PurchaseFailureReason { PaymentDeclined }

    public static class AppStore
    {
        public static bool Pays;
        static int orders;

        public static void InitiatePurchase(string productId, Action<Product> onPaid, Action<string, PurchaseFailureReason> onFailed)
        {
            var pays = Pays;
            FrameLoop.Post(() =>
            {
                if (!pays) { onFailed(productId, PurchaseFailureReason.PaymentDeclined); return; }
                var orderId = "GPA.STAND-IN." + ++orders;
                // Google Play's unified receipt: the purchase JSON inside the payload, each level a string.
                var json = new JObject { ["orderId"] = orderId, ["productId"] = productId, ["purchaseToken"] = "token-" + orders, ["purchaseState"] = 0 };
                var payload = new JObject { ["json"] = json.ToString(Newtonsoft.Json.Formatting.None), ["signature"] = "stand-in" };
                var receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = orderId, ["Payload"] = payload.ToString(Newtonsoft.Json.Formatting.None) };
                onPaid(new Product { id = productId, receipt = receipt.ToString(Newtonsoft.Json.Formatting.None) });
            });
        }
    }
}
