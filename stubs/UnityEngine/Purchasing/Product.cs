// Stand-in for Unity IAP's Product: a product of the store, with the receipt of its purchase.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        /// <summary>
        /// The receipt of the purchase being processed; null before one.
        /// </summary>
        public string receipt { get; internal set; }
    }
}
