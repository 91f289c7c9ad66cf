// Stand-in for Unity IAP's IExtensionProvider: the store-specific parts of a store.
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        /// <summary>
        /// IAppleExtensions or IGooglePlayStoreExtensions; null for another type.
        /// </summary>
        T GetExtension<T>() where T : class;
    }
}
