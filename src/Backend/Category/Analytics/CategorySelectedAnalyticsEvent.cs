/*
 * Builds and sends a category-selection analytics event. Each chosen filter is written into a
 * collector that the constructor creates once, with a fixed event name and a 1.5 second delay.
 * Each With method records one parameter and returns the same instance, so calls can be chained.
 * SendAsync sends only when the collector has custom parameters and a value for category_id.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Category.Analytics
{
    public class CategorySelectedAnalyticsEvent : ICategorySelectedAnalyticsEvent
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private const string                  EventName     = "category_selected_event";
        private static readonly TimeSpan      EventDelay    = TimeSpan.FromSeconds(1.5);
        private readonly        IAnalyticEventDataCollector eventDataCollector;
        
        public CategorySelectedAnalyticsEvent(IAnalyticEventManager eventManager)
        {
            // A null manager leaves the collector null, and any later With or SendAsync call then
            // throws NullReferenceException.
            eventDataCollector = eventManager?.CreateEventDataCollector(EventName, EventDelay);
        }
        
        public ICategorySelectedAnalyticsEvent WithCategoryId(int? categoryId)
        {
            // A null id is still passed on, but SendAsync then skips sending unless the collector
            // reports a value for category_id.
            eventDataCollector.WithParameterValue("category_id", categoryId);
            
            return this;
        }

        public ICategorySelectedAnalyticsEvent WithOrderBy(RouteOrderType param)
        {
            eventDataCollector.WithParameterValue("order_by", param.ToAnalyticValue());
            
            return this;
        }
        
        public ICategorySelectedAnalyticsEvent WithOrderType(RouteOrder type)
        {
            eventDataCollector.WithParameterValue("order_type", type.ToAnalyticValue());

            return this;
        }

        public ICategorySelectedAnalyticsEvent WithSportProfile(SportProfile profile)
        {
            eventDataCollector.WithParameterValue("sport_profile", profile.ToAnalyticValue());

            return this;
        }

        public ICategorySelectedAnalyticsEvent WithArFirst(bool arFirst)
        {
            eventDataCollector.WithParameterValue("ar_first", arFirst);

            return this;
        }

        public ICategorySelectedAnalyticsEvent WithArOnly(bool arOnly)
        {
            eventDataCollector.WithParameterValue("ar_only", arOnly);

            return this;
        }

        public async Task SendAsync()
        {
            // Without a category id the event is dropped without error, and the returned task
            // completes without sending.
            if (eventDataCollector.HasCustomParams && eventDataCollector.ContainsAndHasValue("category_id"))
            {
                await eventDataCollector.SendAsync();
            }
        }
    }
}
