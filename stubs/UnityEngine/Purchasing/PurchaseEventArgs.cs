// Stand-in for Unity IAP's PurchaseEventArgs: the purchase handed to IStoreListener.ProcessPurchase.
namespace UnityEngine.Purchasing
{
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
