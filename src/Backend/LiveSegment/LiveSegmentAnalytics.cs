/*
 * Builds and sends one live-segment activity analytics event through a collector created by the
 * event manager. Callers chain the With methods to add the route, training type, segment counts
 * and Strava connection status, then call SendAsync. Sending depends on a flag that only
 * WithTrainingType sets, so a training type must be supplied, either directly or through
 * WithTraining, and it must be one of the allowed kinds.
 */
using System;
using System.Threading.Tasks;

using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew;
using PeldaRia.Logging;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Analytics;

namespace Sydenor.Backend.LiveSegment {
    public class LiveSegmentAnalytics {
        public const string EventName = "live_segment_activity_event";
        public const string RouteIdParamName = "route_id";
        public const string TrainingTypeParamName = "training_type";
        public const string SegmentsCountParamName = "segments_count";
        public const string CompletedSegmentsCount = "completed_segments_count";
        public const string StravaSubscriptionStatus = "strava_subscription_status";
        internal const string StravaConnectionStatusAnalyticFreeValue = "Free";
        internal const string StravaConnectionStatusAnalyticPremiumValue = "Premium";
        internal const string StravaConnectionStatusAnalyticNoneValue = "None";
        internal const string StravaConnectionStatusAnalyticUnknownValue = "Unknown";
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        private readonly IAnalyticEventDataCollector eventDataCollector;
        /// <summary>
        /// Stays false until WithTrainingType runs, and while it is false SendAsync only logs at
        /// Debug level.
        /// </summary>
        private bool canBeSent;

        public LiveSegmentAnalytics(IAnalyticEventManager analyticEventManager) {
            // One collector is created per instance under EventName, and every With call adds a
            // parameter to it; a null collector throws.
            eventDataCollector = analyticEventManager.CreateEventDataCollector(EventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));
            canBeSent = false;
        }

        public LiveSegmentAnalytics WithRoute(int routeId) {
            eventDataCollector.WithParameterValue(RouteIdParamName, routeId);
            return this;
        }

        public LiveSegmentAnalytics WithTrainingType(AnalyticTrainingType tt) {
            eventDataCollector.WithParameterValue(TrainingTypeParamName, TrainingAnalytics.ConvertType(tt));
            // The flag is overwritten on every call, so a later call with a disallowed type
            // cancels an earlier allowed one.
            canBeSent = IsAllowedTrainingType(tt);
            return this;
        }

        public LiveSegmentAnalytics WithSegmentsCount(int count) {
            eventDataCollector.WithParameterValue(SegmentsCountParamName, count);
            return this;
        }

        public LiveSegmentAnalytics WithCompletedCount(int count) {
            eventDataCollector.WithParameterValue(CompletedSegmentsCount, count);
            return this;
        }

        public LiveSegmentAnalytics WithStravaStatus(LiveSegmentConnectionType connectionType) {
            eventDataCollector.WithParameterValue(StravaSubscriptionStatus, ConvertStatus(connectionType));
            return this;
        }

        /// <summary>
        /// Common is reported as Free. Any value outside the three known members falls through to
        /// Unknown.
        /// </summary>
        public static string ConvertStatus(LiveSegmentConnectionType status) {
            return status switch {
                LiveSegmentConnectionType.Common => StravaConnectionStatusAnalyticFreeValue,
                LiveSegmentConnectionType.Premium => StravaConnectionStatusAnalyticPremiumValue,
                LiveSegmentConnectionType.None => StravaConnectionStatusAnalyticNoneValue,
                _ => StravaConnectionStatusAnalyticUnknownValue
            };
        }

        public LiveSegmentAnalytics WithTraining(IAnalyticTraining training) {
            var analyticsData = training.GetAnalyticsData();
            // Goes through WithTrainingType rather than setting the parameter directly, so the
            // send flag is updated here as well.
            WithTrainingType(analyticsData.TrainingType).WithRoute(analyticsData.RouteId);
            return this;
        }

        public async Task SendAsync() {
            // More than two parameters are required. For example, after WithTraining alone the
            // collector holds route and training type, a count of two, so nothing is sent; adding
            // the segments count raises it to three.
            if (eventDataCollector.ParamsCount > 2 && canBeSent) {
                await eventDataCollector.SendAsync();
            } else {
                Log.Debug("Analytics event: live_segment_activity_event can not be sent, it is empty or its training type is not allowed.");
            }
        }

        private static bool IsAllowedTrainingType(AnalyticTrainingType tt) {
            // Only Training and TimeTrial allow sending; every other type blocks the event.
            return tt == AnalyticTrainingType.Training || tt == AnalyticTrainingType.TimeTrial;
        }
    }
}
