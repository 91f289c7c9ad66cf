// Stand-in for Unity IAP's IAppleExtensions: the App Store's restore, deferred purchases and receipts.
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);

        void RegisterPurchaseDeferredListener(Action<Product> callback);

        string GetTransactionReceiptForProduct(Product product);
    }
}
