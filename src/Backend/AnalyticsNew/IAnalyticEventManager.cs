namespace Sydenor.Backend.AnalyticsNew
{
    using global::Sydenor.Backend.AnalyticsNew.Model;
    public interface IAnalyticEventManager
    {
        /// <summary>
        /// Create an analytic event data collector with the given name.
        /// </summary>
        /// <param name="eventName">Analytic event name.</param>
        /// <returns>An <see cref="IAnalyticEventDataCollector"/> instance.</returns>
        IAnalyticEventDataCollector CreateEventDataCollector(string eventName);

        /// <summary>
        /// Variant that takes a TimeSpan delay.
        /// </summary>
        IAnalyticEventDataCollector CreateEventDataCollector(string eventName, System.TimeSpan delay);

        /// <summary>
        /// Create an analytic event data collector group.
        /// </summary>
        /// <returns>An <see cref="IGroupAnalyticEventsDataCollector"/> instance.</returns>
        IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector();

        IAnalyticEventDataCollector CreateAppStartEvent();

        /// <summary>
        /// Prefilled panorama event; the mode maps to the spectator or training value.
        /// </summary>
        IAnalyticEventDataCollector CreatePanoramaUsedEvent(int routeId, bool allowPanorama, AnalyticPanoramaModeType mode);
    }
}
