/*
 * Message for links whose host is exactly "buy-subscription"; it reads no parameters, so only the
 * checks in the base constructor apply.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class BuySubscriptionDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "buy-subscription";

        public BuySubscriptionDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
        }
    }
}
