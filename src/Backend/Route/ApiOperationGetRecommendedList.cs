/*
 * Requests the recommended route list. The raw JSON array goes to
 * RouteDataFactory.ParseRecommended, which turns it into the read-only list of recommendation data
 * that callers receive.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Recommendation;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRecommendedList : ApiOperation<IReadOnlyList<RouteRecommendationData>>
    {
        protected override string Uri
        {
            get { return "/route/recommended"; }
        }

        protected override IReadOnlyList<RouteRecommendationData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseRecommended(json);
        }
    }
}
