/*
 * Immutable message carrying a category id and the route summaries refreshed for it; the list is
 * stored as passed, not copied.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Info
{
    public class RoutesInfoRefreshedMessage
    {
        public int CategoryId { get; }
        public IReadOnlyList<RouteInfoData> RoutesInfo { get; }

        public RoutesInfoRefreshedMessage(int categoryId, IReadOnlyList<RouteInfoData> routesInfo)
        {
            CategoryId = categoryId;
            RoutesInfo = routesInfo;
        }
    }
}
