using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// Message published for a resolved deep link.
    /// </summary>
    public interface IDeepLinkMessage
    {
        /// <summary>
        /// Value of the link's "uuid" parameter, used for analytics; null when absent.
        /// </summary>
        string UuId { get; }

        Uri OriginalUri { get; }
    }
}
