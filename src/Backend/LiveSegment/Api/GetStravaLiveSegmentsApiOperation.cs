/*
 * Fetches the live segments of one route through an authenticated GET to the gateway, and treats a
 * 400 Bad Request reply as an empty answer rather than an error.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.LiveSegment.Api
{
    public class GetStravaLiveSegmentsApiOperation : BaseAuthApiGatewayOperation<LiveSegmentsInfoData>
    {
        private const string Endpoint = "providers/strava/live-segments/routes";

        /// <summary>
        /// The route id becomes the last path segment, and a constant-delay retry policy is
        /// attached to the request.
        /// </summary>
        public GetStravaLiveSegmentsApiOperation(int routeId, CancellationToken cancellationToken = default(CancellationToken)) : base(HttpMethod.Get, $"{Endpoint}/{routeId}",
            HttpCompletionOption.ResponseContentRead, new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2, 2).Build(), cancellationToken)
        {
        }

        protected override async Task ValidateResponse(HttpResponseMessage response)
        {
            if (response?.StatusCode != System.Net.HttpStatusCode.BadRequest)
                await base.ValidateResponse(response);
        }

        protected override async Task<LiveSegmentsInfoData> ParseResponseAsync(HttpResponseMessage response)
        {
            // A null result reaches ConvertRouteLiveSegments, which then returns an object holding
            // only the route id.
            return response?.StatusCode != System.Net.HttpStatusCode.BadRequest ? await base.ParseResponseAsync(response) : null;
        }
    }
}
