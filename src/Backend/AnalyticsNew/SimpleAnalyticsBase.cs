/*
 * Base for analytics classes that each own one collector for a fixed event name, created in the
 * constructor. Subclasses implement Send. CreateCollector is protected, so a subclass can replace
 * the collector with a new one. A null manager throws ArgumentNullException during construction.
 */
namespace Sydenor.Backend.AnalyticsNew {
    using System;
    using System.Threading.Tasks;

    public abstract class SimpleAnalyticsBase : EventAggregatorSubscriber, ISimpleAnalyticsBase {
        protected readonly string eventName;
        protected readonly IAnalyticEventManager analyticEventManager;
        protected IAnalyticEventDataCollector eventDataCollector;

        public abstract Task Send();

        protected void CreateCollector() {
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(eventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));
        }

        public SimpleAnalyticsBase(IAnalyticEventManager analyticEventManager, string eventName) : base(null, true) {
            this.analyticEventManager = analyticEventManager;
            this.eventName = eventName;
            CreateCollector();
        }
    }
}
