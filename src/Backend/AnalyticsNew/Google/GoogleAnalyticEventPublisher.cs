/*
 * Serialises analytic events into one JSON container and posts it to the configured analytics
 * service URL, logging before and after each send. Single events and event lists are first wrapped
 * in a container from the factory. PublishContainerAsync then serialises the container, logs it
 * under a locally generated id, and runs a GoogleAnalyticApiOperation through the shared request
 * manager on the service-request queue. It returns true when the post completed or there was
 * nothing to send, and false when the send threw.
 */
namespace Sydenor.Backend.AnalyticsNew.Google {
    using AiUnity.NLog.Core;
    using Backend.AnalyticsNew.Common;
    using Backend.Http;
    using Backend.Http.RequestManager;
    using JetBrains.Annotations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using fastJSON;
    using Model;
    using PeldaRia.Logging;

    /// <summary>
    /// responsibility: class responsible for producing http requests and executing them
    /// </summary>
    [UsedImplicitly]
    public class GoogleAnalyticEventPublisher : IAnalyticEventPublisher {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        private static readonly NLogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");
        private readonly HttpRequestManager requestManager;
        private readonly IAnalyticEventsContainerFactory analyticEventsContainerFactory;
        private readonly IAnalyticConfig analyticConfig;
        private readonly IAnalyticsEventIdGenerator analyticsEventIdGenerator;

        private readonly JSONParameters jsonParams;

        public GoogleAnalyticEventPublisher(
            HttpRequestManager requestManager,
            IAnalyticEventsContainerFactory analyticEventsContainerFactory,
            IAnalyticConfig analyticConfig,
            IAnalyticsEventIdGenerator analyticsEventIdGenerator) {
            
            this.analyticConfig = analyticConfig;
            this.requestManager = requestManager;
            this.analyticEventsContainerFactory = analyticEventsContainerFactory;
            this.analyticsEventIdGenerator = analyticsEventIdGenerator;

            // The parameters are copied from fastJSON's global settings, so turning on read-only
            // properties here does not change serialisation elsewhere.
            jsonParams = JSON.Parameters.MakeCopy();
            jsonParams.ShowReadOnlyProperties = true;
        }
        
        public async Task<bool> PublishAsync(AnalyticEvent ae) {
            var container = analyticEventsContainerFactory.Create();
            container.Events.Add(ae);
            return await PublishContainerAsync(container);
        }

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events) {
            var container = analyticEventsContainerFactory.Create();
            // The sequence is enumerated once into the container. A null sequence makes
            // List.AddRange throw ArgumentNullException.
            container.Events.AddRange(events);
            return await PublishContainerAsync(container);
        }

        public async Task<bool> PublishContainerAsync(AnalyticEventsContainer container) {
            // The local id only links the log lines of one send. D5 pads it to five digits, e.g.
            // 42 is logged as 00042.
            var eventLocalId = analyticsEventIdGenerator.GenerateEventId();
            // Serialisation happens before the count check, so an empty container is still
            // serialised even though it is never sent.
            var json = analyticConfig.ForceNiceJson ? JSON.ToNiceJSON(container, jsonParams) : JSON.ToJSON(container, jsonParams);

            // The one-event and many-event branches differ only in their log messages. An empty
            // container returns true without any HTTP call, so callers see it as a success.
            if(container.Events.Count > 1) {
                LogDebug("Sending analytic with ID: {0:D5} as group of {1}.", eventLocalId, container.Events.Count);
                AnalyticsLog.Info("Sending: {0:D5} as group of {1} events", eventLocalId, container.Events.Count);
            }
            else if(container.Events.Count == 1) {
                var ae = container.Events.First();
                LogDebug("Sending analytic event {0} with ID: {1}", ae.Name, eventLocalId);
                AnalyticsLog.Info($"Sending: {eventLocalId:D5} as {ae}");
            }
            else {
                Log.Info("No analytic event to send in the container.");
                return true;
            }

            AnalyticsLog.Debug($"Content: {eventLocalId:D5}\n{json}");
            try {
                // A new retry policy with exponential delay is built for each send. Because of
                // ConfigureAwait(false), the code after the await may not run on the calling
                // context.
                await new GoogleAnalyticApiOperation(
                        json,
                        analyticConfig.AnalyticServiceUrl,
                        new RetryHttpRequestAsyncPolicy.Builder()
                              .WithExponentialDelay(3, 2).Build())
                    .SendAsync(requestManager, QueueId.ServiceRequests)
                    .ConfigureAwait(false);

                AnalyticsLog.Info($"Sent: {eventLocalId:D5}");
                return true;
            } catch (Exception e) {
                LogDebug("Analytic event with id: {0} was not sent, cause: error: {1}", eventLocalId, e.Message);
                AnalyticsLog.Warn($"Failed: {eventLocalId:D5}, error: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Skips the Debug call entirely when debug logging is off.
        /// </summary>
        void LogDebug(string message, params object[] args) {
            if (Log.IsDebugEnabled) {
                Log.Debug(message, args);
            }
        }
    }
}
