// Part of the billing stand-in: the store settings ConfigurationBuilder.Configure hands out. The
// stand-in never loses its service nor defers a purchase, so it never calls these listeners.
using System;

namespace UnityEngine.Purchasing
{
    internal sealed class StandInStoreConfiguration : IGooglePlayConfiguration
    {
        public void SetServiceDisconnectAtInitializeListener(Action action)
        {
        }

        public void SetDeferredPurchaseListener(Action<Product> action)
        {
        }
    }
}
