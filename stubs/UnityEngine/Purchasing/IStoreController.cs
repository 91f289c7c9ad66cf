// Stand-in for Unity IAP's IStoreController: the products and the purchases of an initialized store.
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);

        void ConfirmPendingPurchase(Product product);
    }
}
