/*
 * Posts a route rating to /route/rating, sending route id and rating as invariant-culture numbers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Sends the user's rating of a route: POST with routeid and rating.
    /// </summary>
    public class ApiOperationRateRoute : ApiOperation
    {
        private readonly int routeId;
        private readonly int rating;

        public ApiOperationRateRoute(int routeId, int rating)
        {
            this.routeId = routeId;
            this.rating = rating;
        }

        protected override string Uri => "/route/rating";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString(CultureInfo.InvariantCulture);
            // The rating goes out as given; no range is checked here, so 0 or 7 are sent
            // unchanged.
            p["rating"] = rating.ToString(CultureInfo.InvariantCulture);
        }
    }
}
