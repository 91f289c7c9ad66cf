// Stand-in for Unity IAP's ConfigurationBuilder: the products and store settings for UnityPurchasing.Initialize.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> products = new List<ProductDefinition>();
        private readonly StandInStoreConfiguration configuration = new StandInStoreConfiguration();

        private ConfigurationBuilder()
        {
        }

        internal IReadOnlyList<ProductDefinition> Products
        {
            get { return products; }
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The billing stand-in is no platform store, so a product's store-specific id is its id.
        /// </summary>
        public void AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new ProductDefinition(id, id, type));
        }

        /// <summary>
        /// IGooglePlayConfiguration; null for another type.
        /// </summary>
        public T Configure<T>() where T : class
        {
            return configuration as T;
        }
    }
}
