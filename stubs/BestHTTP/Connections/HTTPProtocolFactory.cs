// Stand-in for BestHTTP's HTTPProtocolFactory: tells the protocol from a URI's scheme.
using System;

namespace BestHTTP.Connections
{
    public static class HTTPProtocolFactory
    {
        /// <summary>
        /// ws and wss are WebSocket, http and https are HTTP, anything else (or no URI) is Unknown.
        /// </summary>
        public static SupportedProtocols GetProtocolFromUri(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
            {
                return SupportedProtocols.Unknown;
            }

            switch (uri.Scheme.ToLowerInvariant())
            {
                case "ws":
                case "wss":
                    return SupportedProtocols.WebSocket;
                case "http":
                case "https":
                    return SupportedProtocols.HTTP;
                default:
                    return SupportedProtocols.Unknown;
            }
        }
    }
}
