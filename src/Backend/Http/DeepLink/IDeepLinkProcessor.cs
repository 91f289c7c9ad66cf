using System;

namespace Sydenor.Backend.Http.DeepLink
{
    /// <summary>
    /// Keeps the pending deep link and publishes resolved links as messages.
    /// </summary>
    public interface IDeepLinkProcessor : IDisposable
    {
        bool HasPendingDeepLink { get; }

        event Action<Uri> ExternalDeepLinkReceived;

        void DiscardPendingDeepLink();

        bool IsSupportedDeepLink(Uri uri);

        bool ProcessDeepLink(Uri uri);

        bool ProcessPendingDeepLink();
    }
}
