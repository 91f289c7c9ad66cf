using System;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// Source of deep links opened from outside the app.
    /// </summary>
    public interface IDeepLinkReceiver
    {
        /// <summary>
        /// The latest link, also one that came before anyone subscribed (cold start).
        /// </summary>
        string LastReceivedDeepLink { get; }

        event Action<string> DeepLinkReceived;
    }
}
