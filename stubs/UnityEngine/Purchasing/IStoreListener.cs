// Stand-in for Unity IAP's IStoreListener: what the program hears from the store.
namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        /// <summary>
        /// A paid purchase. Pending keeps it open until IStoreController.ConfirmPendingPurchase;
        /// an open purchase is delivered here again after the next initialization.
        /// </summary>
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }
}
