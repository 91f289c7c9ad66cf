// Stand-in for Unity IAP's UnityPurchasing: initializes the billing stand-in (StandInStoreController).
using System;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>
        /// Reports to the listener later, on the caller's synchronization context (at once when it
        /// has none): OnInitialized with the builder's products, or OnInitializeFailed when there
        /// are none.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            new StandInStoreController(listener, builder.Products).Initialize();
        }
    }
}
