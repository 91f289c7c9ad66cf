using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Asks the gateway which multiplayer server serves a route, or an online race when an event
    /// id is given: GET /multiplayer/server?sport=cycling&amp;routeId=N (or &amp;eventId=N).
    /// </summary>
    public class ApiGatewayOperationGetMultiplayerServer : BaseApiGatewayOperation<MultiplayerServerInfo>
    {
        private const string UriPath = "/multiplayer/server";

        public ApiGatewayOperationGetMultiplayerServer(SportProfile sport, int? routeId, int? eventId,
            CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, UriPath, cancellationToken: cancellationToken)
        {
            Timeout = TimeSpan.FromSeconds(15);
            AppendQueryParam("sport", sport.ToString().ToLowerInvariant());
            if (routeId.HasValue)
            {
                AppendQueryParam("routeId", routeId);
            }

            if (eventId.HasValue)
            {
                AppendQueryParam("eventId", eventId);
            }
        }
    }
}
