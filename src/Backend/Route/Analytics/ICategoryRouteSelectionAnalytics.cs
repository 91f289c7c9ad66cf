/*
 * Fluent builder for a route-selection analytics record within a category; each With method
 * returns the builder, so calls chain. Unlike IRouteSelectedAnalyticsEvent it has no SendAsync.
 * Its WithRouteId also takes a flag for whether the route was found through search.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Analytics
{
    public interface ICategoryRouteSelectionAnalytics
    {
        public ICategoryRouteSelectionAnalytics WithRouteId(int routeId, bool isInSearch);
        public ICategoryRouteSelectionAnalytics WithCategoryId(int categoryId);
        public ICategoryRouteSelectionAnalytics WithOrderBy(RouteOrderType param);
        public ICategoryRouteSelectionAnalytics WithOrderType(RouteOrder type);
        public ICategoryRouteSelectionAnalytics WithSportProfile(SportProfile profile);
        public ICategoryRouteSelectionAnalytics WithArFirst(bool arFirst);
        public ICategoryRouteSelectionAnalytics WithArOnly(bool arOnly);
    }
}
