using System;

namespace Sydenor.Backend.Http.DeepLink
{
    /// <summary>
    /// Keeps the pending deep link and publishes resolved links as messages.
    /// </summary>
    public interface IDeepLinkProcessor : IDisposable
    {
    }
}
