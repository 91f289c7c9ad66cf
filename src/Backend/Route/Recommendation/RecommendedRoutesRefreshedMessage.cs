/*
 * Message carrying the refreshed recommended routes; the field is readonly, but it holds the
 * caller's mutable list.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Recommendation
{
    public class RecommendedRoutesRefreshedMessage
    {
        public readonly List<RouteRecommendationData> RecommendedRoutes;

        public RecommendedRoutesRefreshedMessage(List<RouteRecommendationData> routes)
        {
            RecommendedRoutes = routes;
        }
    }
}
