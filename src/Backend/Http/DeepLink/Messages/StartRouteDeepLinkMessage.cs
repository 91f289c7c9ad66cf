/*
 * Parses a start-route deep link. It requires an integer route-id parameter and throws
 * ArgumentException naming the host, the parameter and the link when that is missing. The mode
 * parameter is optional and is converted to a RideMode.
 */
using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class StartRouteDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-route";
        private const string RouteIdParameterCaption = "route-id";
        private const string ModeParameterCaption = "mode";
        
        public int RouteId { get; }
        public RideMode Mode { get; }
        
        public StartRouteDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            var parameters = ParseParametersFromUri(uri);
            if (!TryGetParameterAsInt(parameters, RouteIdParameterCaption, out var routeProgramId)) {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            // The result of TryGetParameter is ignored here, so a link without mode still
            // succeeds. ToRideMode then receives whatever value the failed lookup left in modeStr.
            TryGetParameter(parameters, ModeParameterCaption, out var modeStr);
            Mode = modeStr.ToRideMode();

            RouteId = routeProgramId;
        }
    }
}
