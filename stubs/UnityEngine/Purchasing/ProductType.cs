// Stand-in for Unity IAP's ProductType: what kind of product a product is.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Subscription
    }
}
