/*
 * Deep link for the open-app action, which reads no parameters of its own.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class OpenAppDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "open-app";
        
        public OpenAppDeepLinkMessage(Uri uri) : base(UriHostAction, uri) { }
    }
}
