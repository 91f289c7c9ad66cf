/*
 * Fluent builder for a route-selected analytics event: chain the With setters, then await
 * SendAsync to dispatch it. The category id is nullable here, so callers may leave it empty.
 */
using System.Threading.Tasks;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Analytics
{
    public interface IRouteSelectedAnalyticsEvent
    {
        IRouteSelectedAnalyticsEvent WithRouteId(int routeId);
        IRouteSelectedAnalyticsEvent WithCategoryId(int? categoryId);
        IRouteSelectedAnalyticsEvent WithOrderBy(RouteOrderType param);
        IRouteSelectedAnalyticsEvent WithOrderType(RouteOrder type);
        IRouteSelectedAnalyticsEvent WithSportProfile(SportProfile profile);
        IRouteSelectedAnalyticsEvent WithArFirst(bool arFirst);
        IRouteSelectedAnalyticsEvent WithArOnly(bool arOnly);
        Task SendAsync();
    }
}
