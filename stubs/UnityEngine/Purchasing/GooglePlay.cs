// Stand-in for Unity IAP's GooglePlay: the Play Store's name in IDs.
namespace UnityEngine.Purchasing
{
    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }
}
