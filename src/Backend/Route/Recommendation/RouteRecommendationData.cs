/*
 * One recommended route, together with the reason it was recommended and that reason's attributes.
 */
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.Recommendation
{
    public class RouteRecommendationData
    {
        public RouteInfoData Route;
        public RecommendationType Reason;
        public RecommendationAttributesData ReasonAttributes;
    }
}
