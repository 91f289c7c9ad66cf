// Stand-in for Unity IAP's AppleAppStore: the App Store's name in IDs.
namespace UnityEngine.Purchasing
{
    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }
}
