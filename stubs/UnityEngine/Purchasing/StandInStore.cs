// The billing stand-in's own switch (no part of Unity IAP): every purchase fails as
// PurchasingUnavailable - the user stays unpaid - unless a TEST has called SucceedNextPurchase.
// Nothing in src/ or Player/ may call it.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        private static readonly object Sync = new object();

        private static readonly List<string> Succeeding = new List<string>();

        /// <summary>
        /// Purchases delivered to ProcessPurchase and not yet confirmed: product id to receipt.
        /// </summary>
        private static readonly Dictionary<string, string> OpenPurchases = new Dictionary<string, string>();

        /// <summary>
        /// Test-only: the next purchase of this product (its Unity product id) is paid, so it goes to
        /// IStoreListener.ProcessPurchase with a receipt instead of failing. Each call lets one
        /// purchase through.
        /// </summary>
        public static void SucceedNextPurchase(string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                throw new ArgumentNullException(nameof(productId));
            }
            lock (Sync)
            {
                Succeeding.Add(productId);
            }
        }

        internal static bool TakeSucceeding(string productId)
        {
            lock (Sync)
            {
                return Succeeding.Remove(productId);
            }
        }

        internal static bool IsOpen(string productId)
        {
            lock (Sync)
            {
                return OpenPurchases.ContainsKey(productId);
            }
        }

        internal static void Open(string productId, string receipt)
        {
            lock (Sync)
            {
                OpenPurchases[productId] = receipt;
            }
        }

        internal static void Close(string productId)
        {
            lock (Sync)
            {
                OpenPurchases.Remove(productId);
            }
        }

        internal static List<KeyValuePair<string, string>> GetOpenPurchases()
        {
            lock (Sync)
            {
                return new List<KeyValuePair<string, string>>(OpenPurchases);
            }
        }

        /// <summary>
        /// {"Store", "TransactionID", "Payload"}, where Payload is a JSON text whose "json" is the
        /// purchase data {"orderId", "productId", "purchaseTime", "purchaseToken"}.
        /// </summary>
        internal static string NewReceipt(Product product)
        {
            string transactionId = Guid.NewGuid().ToString("N");
            var purchase = new JsonObject
            {
                ["orderId"] = transactionId,
                ["productId"] = product.definition.storeSpecificId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseToken"] = "stand-in-" + transactionId
            };
            var payload = new JsonObject
            {
                ["json"] = purchase.ToJsonString(),
                ["signature"] = ""
            };
            var receipt = new JsonObject
            {
                ["Store"] = "StandInStore",
                ["TransactionID"] = transactionId,
                ["Payload"] = payload.ToJsonString()
            };
            return receipt.ToJsonString();
        }
    }
}
