/*
 * Immutable message describing a route selection: the route id, the sport profile, the route
 * summary and the context it was chosen in, all fixed at construction.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteSelectedMessage
    {
        public int RouteId { get; }
        public RouteSelectionContext Context { get; }
        public RouteInfoData RouteInfo { get; }
        public SportProfile Sport { get; }

        public RouteSelectedMessage(int routeId, SportProfile sport, RouteInfoData routeInfo, RouteSelectionContext context)
        {
            RouteId = routeId;
            RouteInfo = routeInfo;
            Context = context;
            Sport = sport;
        }
    }
}
