// Stand-in for Unity IAP's ProductDefinition: a product's id, its id in the store and its type.
namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }

        public string storeSpecificId { get; }

        public ProductType type { get; }
    }
}
