/*
 * Collects the parameters of one "activity_record_event" analytics event for a finished training
 * and sends it. Public setters store flags and durations in fields. SetTrainingData then reads
 * those fields and the training's analytics data, and writes common flags, power availability,
 * training figures, frames per second and rider info into one event data collector. Send adds
 * whether an activity was created and dispatches the event. The setters must run before
 * SetTrainingData, because their values are read at that moment.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using System;
using UnityEngine;

namespace Sydenor.Backend.Training.Analytics {
    public static class TrainingAnalyticsExtension {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Returns a percentage rounded to two decimals and clamped to 0..100. Workouts use Time /
        /// WorkedTime and other types use Distance / RouteLength; null data or a zero divisor gives
        /// 0. For example, Distance 7500 over RouteLength 10000 gives 75, while a workout with Time
        /// 1800 and WorkedTime 1200 gives 150, which is clamped to 100.
        /// </summary>
        public static double GetCompletePercent(this MainTrainingActivityAnalyticsData data) {
            if (data == null) {
                return 0;
            }

            double completePercent;

            if (data.TrainingType == AnalyticTrainingType.Workout) {
                Log.Info("Calculating completion percentage of workout - " +
                           $"[Time: {data.Time}, WorkedTime: {data.WorkedTime}]");

                completePercent = data.WorkedTime != 0
                    ? data.Time / data.WorkedTime * 100
                    : 0;
            } else {
                Log.Info("Calculating completion percentage of route ride - " +
                         $"[Distance: {data.Distance}, Route Length: {data.RouteLength}]");

                completePercent = data.RouteLength != 0
                    ? data.Distance / data.RouteLength * 100
                    : 0;
            }

            return PeldaRia.Maths.VTMath.Clamp(Math.Round(completePercent, 2), 0, 100);
        }
    }
    
    public class TrainingAnalytics : EventAggregatorSubscriber, ITrainingAnalytics {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        public TrainingAnalytics(IAnalyticEventManager analyticEventManager, int startFrameCount):
        base(null, true) {
            // The ?? throw covers both a null manager and a factory that returns null, so the
            // readonly collector is never null once construction succeeds.
            eventDataCollector = analyticEventManager?.CreateEventDataCollector("activity_record_event") ?? throw new ArgumentNullException(nameof(analyticEventManager));
            // Starts as cancelled, so the event reports a user cancellation unless
            // SetCancelledByUser(false) is called before SetTrainingData.
            wasUserCanceled = true;
            this.startFrameCount = startFrameCount;
        }

        /// <summary>
        /// Sends only if SetTrainingData has already put parameters into the collector; otherwise
        /// the event is dropped with a warning. activity_created is added here, after the training
        /// data.
        /// </summary>
        public void Send(bool isActivityCreated) {
            if (eventDataCollector.ParamsCount > 0) {
                eventDataCollector.WithParameterValue("activity_created", isActivityCreated);
                eventDataCollector.SendAsync();
            } else {
                Log.Warn("Analytics about training can not be send, cause it does not contain any data");
            }
        }

        public void SetExecutedByTutorial(bool byTutorial) {
            isExecutedByTutorial = byTutorial;
        }

        public void SetTrainingPartSkipped(bool skipped) {
            wasTrainingPartSkipped = skipped;
        }

        public void SetDraftingEnabled(bool enabled) {
            isDraftingEnabled = enabled;
        }

        public void SetCancelledByUser(bool wasCanceled) {
            wasUserCanceled = wasCanceled;
        }

        public void SetAutoCameraEnabled(bool wasEnabled) {
            wasAutoCameraEnabled = wasEnabled;
        }

        public void SetTrainingData(IAnalyticTraining training, int endFrameCount) {
            // A null training or null analytics data writes nothing, so a later Send logs its
            // warning instead of sending.
            MainTrainingActivityAnalyticsData activityAnalyticData = training?.GetAnalyticsData();

            if (activityAnalyticData == null) {
                return;
            }

            // The steps write into the same collector in turn. If one throws, for example
            // ConvertType on an unlisted training type, the exception is logged and the parameters
            // already written stay, so Send can still dispatch a partial event.
            try {
                SetCommonParams();
                SetTelemetryData();
                SetTrainingData(activityAnalyticData);
                SetFrameData(endFrameCount, activityAnalyticData);
                SetRiderData(activityAnalyticData.UserRider);
            } catch (Exception e) {
                Log.Error(e, "Cannot set training analytics data, cause :" + e.Message);
            }
        }

        public void SetCooldownDuration(double duration) {
            cooldownDuration = duration;
        }

        public void SetWarmupDuration(double duration) {
            warmupDuration = duration;
        }

        public void SetPowerAvailable(double value) {
            powerAvailable = value;
        }

        public void SetAutoPauseEnabled(bool value) {
            autoPauseEnabled = value;
        }
        
        public void SetEventReenter() {
            isEventReenter = true;
        }

        /// <summary>
        /// Unlisted training types throw, whereas ConvertBikeType falls back to "unknown".
        /// </summary>
        public static string ConvertType(AnalyticTrainingType trainingType) {
            switch (trainingType) {
                case AnalyticTrainingType.Workout: return "Workout";
                case AnalyticTrainingType.GroupRide: return "GroupRide";
                case AnalyticTrainingType.Race: return "Race";
                case AnalyticTrainingType.TimeTrial: return "TimeTrial";
                case AnalyticTrainingType.Training: return "Training";
                default:
                    throw new ArgumentOutOfRangeException(nameof(trainingType), trainingType, null);
            }
        }
        
        public static string ConvertBikeType(BikeType bt) {
            switch (bt) {
                case BikeType.Road:
                    return "Road";
                case BikeType.TimeTrial:
                    return "TT";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Only cycling riders get a real bike type; null riders and other sports get "unknown".
        /// </summary>
        private static string ConvertBikeType(IRider rider) {
            if (rider == null || rider.Sport != SportProfile.Cycling) {
                return "unknown";
            }

            return ConvertBikeType(rider.BikeType);
        }

        private void SetRiderData(IRider rider) {
            if (rider == null) {
                eventDataCollector
                    .WithParameterValue("bike_type", "unknown")
                    .WithParameterValue("sport_type", "unknown");

                return;
            }

            eventDataCollector
                .WithParameterValue("bike_type", ConvertBikeType(rider))
                .WithParameterValue("sport_type", rider.Sport.ToAnalyticValue());
        }

        private void SetCommonParams() {
            eventDataCollector
                .WithParameterValue("skip", wasTrainingPartSkipped)
                .WithParameterValue("cancelled_by_user", wasUserCanceled)
                .WithParameterValue("started_from_tutorial", isExecutedByTutorial)
                .WithParameterValue("event_reenter", isEventReenter)
                .WithParameterValue("drafting_enable", isDraftingEnabled)
                .WithParameterValue("cool_down_duration", cooldownDuration)
                .WithParameterValue("warm_up_duration", warmupDuration)
                .WithParameterValue("auto_camera_enabled", wasAutoCameraEnabled)
                .WithParameterValue("auto_pause_enabled", autoPauseEnabled);
        }

        private void SetTelemetryData() {
            // Non-negative values are treated as a fraction and sent as a rounded percentage, so
            // 0.456 becomes 46. Negative values are sent unchanged.
            eventDataCollector.WithParameterValue("power_availability", powerAvailable >= 0 ? Mathf.Round(100 * (float) powerAvailable) : powerAvailable);
        }

        private void SetTrainingData(MainTrainingActivityAnalyticsData activityAnalyticData) {
            // Rider counts are floored at 0, so a negative count is never reported.
            eventDataCollector
                .WithParameterValue("training_type", ConvertType(activityAnalyticData.TrainingType))
                .WithParameterValue("route_id", activityAnalyticData.RouteId)
                .WithParameterValue("ghost_riders_count", Math.Max(activityAnalyticData.GhostRiderCount, 0))
                .WithParameterValue("virtual_riders_count", Math.Max(0, activityAnalyticData.VirtualRiderCount))
                .WithParameterValue("pause_duration", activityAnalyticData.TotalPauseTime)
                .WithParameterValue("duration", activityAnalyticData.Time)
                .WithParameterValue("workout_id", activityAnalyticData.WorkoutId)
                .WithParameterValue("event_id", activityAnalyticData.EventId)
                .WithParameterValue("late_start", activityAnalyticData.DelayedStart)
                .WithParameterValue("activity_id", activityAnalyticData.AnalyticActivityId.ToString())
                .WithParameterValue("completion_percent", activityAnalyticData.GetCompletePercent())
                .WithParameterValue("reality_level", activityAnalyticData.RealityLevel)
                .WithParameterValue("personal_best_enabled", activityAnalyticData.PersonalBestEnabled);
        }

        private void SetFrameData(int endFrameCount, MainTrainingActivityAnalyticsData activityAnalyticData) {
            // Computes frames per second over the whole session: elapsed frames divided by
            // training time plus cooldown, warmup and pause time. The duration is truncated to
            // whole seconds and the division is integer division. For example, 54000 frames over
            // 900 s gives 60. A total of 0.9 s truncates to 0 and reports 0 instead of dividing by
            // zero.
            var workedDurationSeconds = (int) (activityAnalyticData.Time + cooldownDuration + warmupDuration + activityAnalyticData.TotalPauseTime);

            if (workedDurationSeconds > 0) {
                eventDataCollector.WithParameterValue("frame_count", (endFrameCount - startFrameCount) / workedDurationSeconds);
            } else {
                eventDataCollector.WithParameterValue("frame_count", 0);
            }
        } 

        /// <summary>
        /// Created once in the constructor; each Set step adds to it, and Send dispatches it.
        /// </summary>
        private readonly IAnalyticEventDataCollector eventDataCollector;
        /// <summary>
        /// Frame counter value at construction, used as the baseline subtracted from the end frame
        /// count.
        /// </summary>
        private readonly int startFrameCount;

        /// <summary>
        /// Values stored by the public setters and read only when SetTrainingData builds the event.
        /// </summary>
        private double cooldownDuration;
        private double warmupDuration;
        private bool isEventReenter;
        private bool isExecutedByTutorial;
        private bool wasTrainingPartSkipped;
        private bool isDraftingEnabled;
        private bool wasUserCanceled;
        private bool wasAutoCameraEnabled;
        private double powerAvailable;
        private bool autoPauseEnabled;
    }
}
