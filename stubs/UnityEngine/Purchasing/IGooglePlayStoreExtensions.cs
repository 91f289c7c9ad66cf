// Stand-in for Unity IAP's IGooglePlayStoreExtensions: the Play Store's restore.
using System;

namespace UnityEngine.Purchasing
{
    public interface IGooglePlayStoreExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
