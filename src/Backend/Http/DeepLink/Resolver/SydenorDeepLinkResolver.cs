/*
 * Maps a "com.sydenor" Uri to a message object chosen by its lowercased host. Unsupported schemes
 * and unknown hosts throw ArgumentException with Source set to "IDeepLinkResolver", which
 * DeepLinkProcessor uses to tell resolver errors from others. A null Uri throws
 * ArgumentNullException.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;
using JetBrains.Annotations;

namespace Sydenor.Backend.Http.DeepLink.Resolver
{
    [UsedImplicitly]
    public class SydenorDeepLinkResolver : IDeepLinkResolver
    {
        public string DeepLinkScheme => "com.sydenor";

        public bool IsSupportedDeepLink(Uri uri)
        {
            // A relative Uri is rejected before Scheme is read, since Uri.Scheme throws
            // InvalidOperationException on relative URIs.
            return uri != null && uri.IsAbsoluteUri && uri.Scheme == DeepLinkScheme;
        }

        public IDeepLinkMessage ResolveDeepLink(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (!IsSupportedDeepLink(uri))
            {
                throw new ArgumentException($"Cannot process deeplink if url is not a sydenor deeplink: {uri.OriginalString}")
                {
                    Source = nameof(IDeepLinkResolver)
                };
            }

            // The host is lowercased for the switch. BaseSydenorDeepLinkMessage compares against
            // the unmodified Uri.Host, and System.Uri already lowercases the host for standard
            // forms.
            var host = uri.Host.ToLower();
            IDeepLinkMessage message;
            switch (host)
            {
                case BuySubscriptionDeepLinkMessage.UriHostAction:
                    message = new BuySubscriptionDeepLinkMessage(uri);
                    break;
                case "start-route":
                    message = new StartRouteDeepLinkMessage(uri);
                    break;
                case "start-workout":
                    message = new StartWorkoutDeepLinkMessage(uri);
                    break;
                case "set-route-category":
                    message = new SetRouteCategoryDeepLinkMessage(uri);
                    break;
                case "set-event":
                    message = new SetEventDeepLinkMessage(uri);
                    break;
                case "extend-trial":
                    message = new ExtendTrialDeepLinkMessage(uri);
                    break;
                case "open-app":
                    message = new OpenAppDeepLinkMessage(uri);
                    break;
                default:
                    // The exception text names the lowercased host, not the original string.
                    throw new ArgumentException($"Cannot process deeplink: '{host}' does not map to any of supported deep link action")
                    {
                        Source = nameof(IDeepLinkResolver)
                    };
            }
            
            return message;
        }
    }
}
