// Stand-in for Unity IAP's ProductCollection: the store's products.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            this.products = products.ToList();
        }

        internal int Count
        {
            get { return products.Count; }
        }

        /// <summary>
        /// The product with this id or store-specific id; null when there is none.
        /// </summary>
        public Product WithID(string id)
        {
            return products.FirstOrDefault(p => p.definition.id == id) ?? products.FirstOrDefault(p => p.definition.storeSpecificId == id);
        }
    }
}
