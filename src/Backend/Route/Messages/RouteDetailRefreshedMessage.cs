/*
 * Reports the result of loading one route's detail. Success is derived from the detail being
 * non-null, so a failed load is signalled by passing null.
 */
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteDetailRefreshedMessage
    {
        public int RouteId { get; }
        public RouteDetailData RouteDetail { get; }
        public bool Success => RouteDetail != null;

        public RouteDetailRefreshedMessage(int routeId, RouteDetailData routeDetail)
        {
            RouteId = routeId;
            RouteDetail = routeDetail;
        }
    }
}
