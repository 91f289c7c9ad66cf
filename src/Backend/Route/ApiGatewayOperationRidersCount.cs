/*
 * Defines a gateway GET request for the number of riders on a route. The constructor fixes the
 * path, a 15-second timeout and a routeId query parameter, and the base class runs the request and
 * yields RidersCountResponseData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route
{
    public class ApiGatewayOperationRidersCount : BaseApiGatewayOperation<RidersCountResponseData>
    {
        private const string UriPath = "/multiplayer/riders/count";
        
        public ApiGatewayOperationRidersCount(int routeId, CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, UriPath, cancellationToken: cancellationToken)
        {
            Timeout = System.TimeSpan.FromSeconds(15);
            AppendQueryParam("routeId", routeId);
        }
    }
}
