/*
 * Sends route-browsing choices to two analytics events built over the same manager: one for
 * picking a route within a category and one for picking a category. Every With method records its
 * value on both events, except the route id, which goes only to the route event, and returns this
 * for chaining. Sending is started by the setters themselves: WithRouteId sends the route event,
 * and a positive WithCategoryId sends the category event. Values must therefore be recorded before
 * the sending call to be part of that send.
 */
using System;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Category.Analytics;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Analytics
{
    public class CategoryRouteSelectionAnalytics : ICategoryRouteSelectionAnalytics
    {
        private readonly IRouteSelectedAnalyticsEvent routeSelectedAnalyticsEvent;
        private readonly ICategorySelectedAnalyticsEvent categorySelectionAnalytics;

        public CategoryRouteSelectionAnalytics(IAnalyticEventManager analyticEventManager)
        {
            // The check matters because RouteSelectedAnalyticsEvent accepts a null manager and
            // would keep a null collector.
            if (analyticEventManager == null)
            {
                throw new ArgumentNullException(nameof(analyticEventManager));
            }

            routeSelectedAnalyticsEvent = new RouteSelectedAnalyticsEvent(analyticEventManager);
            categorySelectionAnalytics = new CategorySelectedAnalyticsEvent(analyticEventManager);
        }

        public ICategoryRouteSelectionAnalytics WithRouteId(int routeId, bool isInSearch)
        {
            // During search the route id is neither recorded nor sent, and the route event's own
            // SendAsync also refuses to send without both a route and a category id.
            if (!isInSearch)
                routeSelectedAnalyticsEvent.WithRouteId(routeId).SendAsync();
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithCategoryId(int categoryId)
        {
            // Zero or negative means no category: both events record null and nothing is sent. For
            // example, 7 records 7 on both and sends the category event, while 0 records null and
            // sends nothing.
            if (categoryId > 0)
            {
                routeSelectedAnalyticsEvent.WithCategoryId(categoryId);
                categorySelectionAnalytics.WithCategoryId(categoryId).SendAsync();
            }
            else
            {
                routeSelectedAnalyticsEvent.WithCategoryId(null);
                categorySelectionAnalytics.WithCategoryId(null);
            }

            return this;
        }

        public ICategoryRouteSelectionAnalytics WithOrderBy(RouteOrderType param)
        {
            routeSelectedAnalyticsEvent.WithOrderBy(param);
            categorySelectionAnalytics.WithOrderBy(param);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithOrderType(RouteOrder type)
        {
            routeSelectedAnalyticsEvent.WithOrderType(type);
            categorySelectionAnalytics.WithOrderType(type);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithSportProfile(SportProfile profile)
        {
            routeSelectedAnalyticsEvent.WithSportProfile(profile);
            categorySelectionAnalytics.WithSportProfile(profile);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithArFirst(bool arFirst)
        {
            routeSelectedAnalyticsEvent.WithArFirst(arFirst);
            categorySelectionAnalytics.WithArFirst(arFirst);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithArOnly(bool arOnly)
        {
            routeSelectedAnalyticsEvent.WithArOnly(arOnly);
            categorySelectionAnalytics.WithArOnly(arOnly);
            return this;
        }
    }
}
