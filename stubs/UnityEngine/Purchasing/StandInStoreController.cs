// Part of the billing stand-in: the initialized store that UnityPurchasing.Initialize gives the
// listener - products, purchases (failing unless a test let one through, see StandInStore),
// confirmation, restore and receipts.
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
                foreach (KeyValuePair<string, string> purchase in StandInStore.GetOpenPurchases())
                {
                    Product product = products.WithID(purchase.Key);
                    if (product != null)
                    {
                        Deliver(product, purchase.Value);
                    }
                }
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
                else if (StandInStore.IsOpen(product.definition.id))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                }
                else if (!StandInStore.TakeSucceeding(product.definition.id))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                }
                else
                {
                    Deliver(product, StandInStore.NewReceipt(product));
                }
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null)
            {
                StandInStore.Close(product.definition.id);
            }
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

        private void Deliver(Product product, string receipt)
        {
            product.receipt = receipt;
            StandInStore.Open(product.definition.id, receipt);
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
            {
                StandInStore.Close(product.definition.id);
            }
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
