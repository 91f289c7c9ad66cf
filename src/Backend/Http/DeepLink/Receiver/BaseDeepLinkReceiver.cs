/*
 * OnDeepLinkReceived records the URL in LastReceivedDeepLink before raising DeepLinkReceived, so
 * code that subscribes later can still read the most recent link.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    public abstract class BaseDeepLinkReceiver : IDeepLinkReceiver
    {
        public string LastReceivedDeepLink { get; private set; }
        public event Action<string> DeepLinkReceived;
        
        protected void OnDeepLinkReceived(string absoluteUrl)
        {
            LastReceivedDeepLink = absoluteUrl;
            var handler = DeepLinkReceived;
            handler?.Invoke(absoluteUrl);
        }
    }
}
