using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Http.DeepLink.Resolver
{
    /// <summary>
    /// Turns a deep link into the message that the app publishes for it.
    /// </summary>
    public interface IDeepLinkResolver
    {
        bool IsSupportedDeepLink(Uri uri);

        /// <summary>
        /// Throws ArgumentException (Source = nameof(IDeepLinkResolver)) for a link it cannot map.
        /// </summary>
        IDeepLinkMessage ResolveDeepLink(Uri uri);
    }
}
