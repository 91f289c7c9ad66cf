/*
 * Each call builds a new BasicDeepLinkReceiver, which subscribes to Unity's deep link event.
 */
namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    public static class DeepLinkReceiverFactory
    {
        public static IDeepLinkReceiver CreateReceiver()
        {
            return new BasicDeepLinkReceiver();
        }
    }
}
