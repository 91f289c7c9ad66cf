// Stand-in for Unity IAP's ProductMetadata: what the store says about a product.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; }
    }
}
