/*
 * Groups several named event collectors so they can be published together in one PublishAllAsync
 * call. AddEvent creates each collector through the event manager and registers it by name.
 * SendAllAsync builds every collector and hands the snapshots to the publisher directly, without
 * going through each collector's own SendAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicGroupAnalyticEventsDataCollector : IGroupAnalyticEventsDataCollector
    {
        private readonly
            Dictionary<string, IAnalyticEventDataCollector>
            eventCollectors;

        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IAnalyticEventPublisher analyticEventPublisher;

        public BasicGroupAnalyticEventsDataCollector(IAnalyticEventManager analyticEventManager, IAnalyticEventPublisher analyticEventPublisher)
        {
            eventCollectors = new Dictionary<string, IAnalyticEventDataCollector>();
            this.analyticEventManager = analyticEventManager;
            this.analyticEventPublisher = analyticEventPublisher;
        }

        public IAnalyticEventDataCollector AddEvent(string name)
        {
            var collector = analyticEventManager.CreateEventDataCollector(name);
            // Adding a name twice throws ArgumentException. The indexer throws
            // KeyNotFoundException for a name that was never added.
            eventCollectors.Add(name, collector);
            return collector;
        }

        public IAnalyticEventDataCollector this[string name] => eventCollectors[name];

        public async Task SendAllAsync()
        {
            var events = eventCollectors.Select(c => c.Value.Build()).ToList();
            // An empty group publishes nothing. Collectors are not cleared after publishing.
            if (events.Count > 0)
            {
                await analyticEventPublisher.PublishAllAsync(events);
            }
        }
    }
}
