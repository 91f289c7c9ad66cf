/*
 * Deep link for the set-event action. It reads the "event-id" parameter as an integer through the
 * base class's GetInt and exposes it as EventId.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class SetEventDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "set-event";
        private const string RouteIdParameterCaption = "event-id";
        
        public int EventId { get; }
        
        public SetEventDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            EventId = GetInt(RouteIdParameterCaption);
        }
    }
}
