// Stand-in for Unity IAP's IGooglePlayConfiguration: the Play Store's settings, given before initialization.
using System;

namespace UnityEngine.Purchasing
{
    public interface IGooglePlayConfiguration
    {
        void SetServiceDisconnectAtInitializeListener(Action action);

        void SetDeferredPurchaseListener(Action<Product> action);
    }
}
