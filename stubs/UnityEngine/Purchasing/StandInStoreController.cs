// Part of the billing stand-in: the initialized store that UnityPurchasing.Initialize gives the
// listener - products, purchases (each fails: the user stays unpaid), confirmation, restore and
// receipts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine.Purchasing
{
    internal sealed class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
    {
        /// <summary>
        /// The stand-in's price of every product.
        /// </summary>
        private const string PriceString = "$9.99";

        private readonly IStoreListener listener;
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public StandInStoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata(PriceString))));
        }

        public ProductCollection products { get; }

        public void Initialize()
        {
            Post(() =>
            {
                if (products.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                listener.OnInitialized(this, this);
            });
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            Post(() =>
            {
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                }
                else
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                }
            });
        }

        /// <summary>
        /// No purchase is ever open: nothing to confirm.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : class
        {
            return this as T;
        }

        /// <summary>
        /// Succeeds with nothing to restore: open purchases come back at initialization.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            Post(() => callback?.Invoke(true));
        }

        /// <summary>
        /// The stand-in never defers a purchase.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback)
        {
        }

        public string GetTransactionReceiptForProduct(Product product)
        {
            return product?.receipt;
        }

        /// <summary>
        /// Store answers come later, on the caller's synchronization context; without one, at once.
        /// </summary>
        private void Post(Action action)
        {
            if (context == null)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }
    }
}
