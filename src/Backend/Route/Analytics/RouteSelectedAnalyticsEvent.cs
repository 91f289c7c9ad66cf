/*
 * Builds the route_selected_by_category_event analytics event. Each With method stores one named
 * parameter on a collector created from the event manager and returns this for chaining. Enum
 * values are first converted through ToAnalyticValue. SendAsync forwards the collected data only
 * when custom parameters exist and both route_id and category_id have been recorded; otherwise it
 * logs a warning and sends nothing.
 */
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Analytics
{
    public class RouteSelectedAnalyticsEvent : IRouteSelectedAnalyticsEvent
    {
        private const string EventName = "route_selected_by_category_event";
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector eventDataCollector;

        public RouteSelectedAnalyticsEvent(IAnalyticEventManager eventManager)
        {
            // With a null manager the collector stays null.
            eventDataCollector = eventManager?.CreateEventDataCollector(EventName);
        }
        
        public IRouteSelectedAnalyticsEvent WithRouteId(int routeId)
        {
            eventDataCollector.WithParameterValue("route_id", routeId);
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithCategoryId(int? categoryId)
        {
            eventDataCollector.WithParameterValue("category_id", categoryId);
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithOrderBy(RouteOrderType param)
        {
            eventDataCollector.WithParameterValue("order_by", param.ToAnalyticValue());
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithOrderType(RouteOrder type)
        {
            eventDataCollector.WithParameterValue("order_type", type.ToAnalyticValue());
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithSportProfile(SportProfile profile)
        {
            eventDataCollector.WithParameterValue("sport_profile", profile.ToAnalyticValue());
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithArFirst(bool arFirst)
        {
            eventDataCollector.WithParameterValue("ar_first", arFirst);
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithArOnly(bool arOnly)
        {
            eventDataCollector.WithParameterValue("ar_only", arOnly);
            return this;
        }

        public async Task SendAsync()
        {
            // All three conditions must hold. For example, a route id recorded with no
            // WithCategoryId call leaves category_id absent, so only the warning is logged.
            if (eventDataCollector.HasCustomParams && eventDataCollector.ContainParams("route_id") && eventDataCollector.ContainParams("category_id"))
            {
                await eventDataCollector.SendAsync();
            }
            else
            {
                Log.Warn("Event route_selected_by_category_event can not be sent, it is empty.");
            }
        }
    }
}
