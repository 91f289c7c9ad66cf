/*
 * Builds analytic events and wraps them in collectors that gather parameters and publish through
 * the shared IAnalyticEventPublisher. Every event made here starts with app_name and app_version
 * taken from IAnalyticConfig. The named factory methods add their own parameters on top and return
 * the collector to the caller, which sends it later.
 */
using System;

namespace Sydenor.Backend.AnalyticsNew.Common {
    using Backend.AnalyticsNew.Model;
    using System.Collections.Generic;
    using UnityEngine;

    public class AnalyticEventManager : IAnalyticEventManager {
        private readonly IAnalyticEventPublisher analyticEventPublisher;
        private readonly IAnalyticConfig analyticConfig;

        public AnalyticEventManager(
            IAnalyticEventPublisher analyticEventPublisher,
            IAnalyticConfig analyticConfig) {
            this.analyticEventPublisher = analyticEventPublisher;
            this.analyticConfig = analyticConfig;
        }

        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName) {
            return new BasicAnalyticEventDataCollector(
                Create(eventName),
                analyticEventPublisher);
        }

        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName, TimeSpan delay) {
            return new DelayedAnalyticEventDataCollector(Create(eventName), analyticEventPublisher, delay);
        }

        /// <summary>
        /// The group collector gets this manager as well as the publisher, so it can create its
        /// events through the same manager.
        /// </summary>
        public IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector() {
            return new BasicGroupAnalyticEventsDataCollector(
                this,
                analyticEventPublisher);
        }

        /// <summary>
        /// The values are read from Unity's SystemInfo when this method is called, so they describe
        /// the device the app is running on.
        /// </summary>
        public IAnalyticEventDataCollector CreateAppStartEvent() {
            var evt = CreateEventDataCollector("app_started");

            evt.WithParameterValue("device_name", SystemInfo.deviceName)
                .WithParameterValue("device_model", SystemInfo.deviceModel)
                .WithParameterValue("device_unique_identifier", SystemInfo.deviceUniqueIdentifier)
                .WithParameterValue("graphics_device_name", SystemInfo.graphicsDeviceName)
                .WithParameterValue("processor_type", SystemInfo.processorType);

            return evt;
        }

        public IAnalyticEventDataCollector CreatePanoramaUsedEvent(int routeId, bool allowPanorama, AnalyticPanoramaModeType mode) {
            var evt = CreateEventDataCollector("panorama_used_event");

            // The mode goes through the lowercase mapper in AnalyticsExtension, e.g. Spectator
            // becomes "spectator". The route id and the setting are stored as a raw int and bool.
            evt.WithParameterValue("panorama_used_route_id", routeId)
                .WithParameterValue("panorama_used_setting", allowPanorama)
                .WithParameterValue("panorama_used_mode", mode.ToAnalyticValue());

            return evt;
        }

        /// <summary>
        /// Each event gets its own dictionary, seeded with the two app parameters. Later
        /// WithParameterValue calls on the collector add to these.
        /// </summary>
        private AnalyticEvent Create(string name) {
            return new AnalyticEvent {
                Name = name,
                Parameters = new Dictionary<string, object> {
                    ["app_name"] = analyticConfig.AppNameType,
                    ["app_version"] = analyticConfig.AppVersion
                }
            };
        }
    }
}
