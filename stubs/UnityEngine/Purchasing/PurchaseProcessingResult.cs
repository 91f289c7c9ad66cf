// Stand-in for Unity IAP's PurchaseProcessingResult: whether the program has finished with a purchase.
namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }
}
