/*
 * Keeps the single current app state for the companion app and raises events when it changes or
 * when new ride data is ready. Public methods either replace the state outright (start or end of a
 * session) or edit a JSON clone of the current session state through ChangeTrainingSessionData.
 * SetAppStateData then compares the edited clone with the stored state and stores and announces it
 * only on a real change. Session edits do nothing until a session has been started, because they
 * need the stored state to be an AppTrainingSessionData. Ride data is built by the factory and
 * throttled to one event per 500 ms across both update overloads. It is only sent while the state
 * is Ride.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Training;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    [UsedImplicitly]
    public class SignalRAppStateProvider : ISignalRAppStateProvider
    {
        /// <summary>
        /// Raised only from SetAppStateData. It carries the stored state object, which is the
        /// previous object when a forced send found no change.
        /// </summary>
        public event EventHandler<AppStateEventArgs> AppStateChanged;
        public event EventHandler<RideDataEventArgs> RideDataChanged;

        /// <summary>
        /// The same four keys as the session's default connected sensors. They become the keys of
        /// the sensor dictionary in the ride data.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, string> sensorDataMapper = new Dictionary<SydenorAttribute, string>
        {
            { SydenorAttribute.Speed, "speed" },
            { SydenorAttribute.Power, "power" },
            { SydenorAttribute.HeartRate , "heartRate" },
            { SydenorAttribute.Cadence , "cadence" }
        };

        private readonly AppTrainingDataFactory trainingDataFactory;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Minimum gap between ride-data events. Both UpdateTrainingRideData overloads share it
        /// through lastSendState.
        /// </summary>
        private readonly TimeSpan delay = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Starts at DateTime.MinValue, so the first update passes the throttle. It moves only
        /// after an event has been raised, so skipped or empty updates do not delay the next one.
        /// </summary>
        private DateTime lastSendState;
        private AppStateData appStateData;
        /// <summary>
        /// Pending countdown length in seconds. Any value of 0 or less means no countdown; both
        /// session start and session end reset it to -1.
        /// </summary>
        private float countdownTimeToStart = -1;

        public AppStateData AppState => appStateData;

        public string DeviceName { get; }

        public SignalRAppStateProvider(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            appStateData = new AppStateData
            {
                State = AppStateType.NoRide
            };
            
            trainingDataFactory = new AppTrainingDataFactory(sensorDataMapper);

            // Read once at construction from Unity's system info.
            DeviceName = UnityEngine.SystemInfo.deviceName;
        }

        /// <summary>
        /// Forced, so listeners get NoRide even when the app is already in that state.
        /// </summary>
        public void EndTrainingSessionState()
        {
            countdownTimeToStart = -1;
            SetAppStateData(new AppStateData
            {
                State = AppStateType.NoRide
            }, true);
        }

        public void StartTrainingSessionState(TrainingPrepareSettingsData trainingPrepareSettings)
        {
            try
            {
                var routeId = trainingPrepareSettings.RouteId;
                
                // A positive workout id takes precedence over event, race and watch settings and
                // becomes the item id. As a result, WatchMode never applies to workouts.
                if (trainingPrepareSettings.WorkoutId > 0)
                {
                    StartTrainingSessionState(AppTrainingSessionType.Workout, trainingPrepareSettings.WorkoutId, routeId);
                    return;
                }

                AppTrainingSessionType type;
                int itemId;
                // For events the event id is the item id. Event types other than Race and
                // GroupRide fall back to Training.
                if (trainingPrepareSettings.EventData != null)
                {
                    itemId = trainingPrepareSettings.EventData.Id;
                    type = trainingPrepareSettings.EventData.Type switch
                    {
                        EventType.Race => AppTrainingSessionType.Race,
                        EventType.GroupRide => AppTrainingSessionType.GroupRide,
                        _ => AppTrainingSessionType.Training,
                    };
                }
                else
                {
                    // Without an event, the route id also serves as the item id, and RaceMode
                    // picks between Race and Training.
                    itemId = routeId;
                    type = trainingPrepareSettings.RaceMode ? AppTrainingSessionType.Race : AppTrainingSessionType.Training;
                }

                // Watch mode overrides the type chosen for an event or route, but the item id is
                // kept.
                if (trainingPrepareSettings.WatchMode)
                {
                    type = AppTrainingSessionType.WatchMode;
                }
                
                StartTrainingSessionState(type, itemId, routeId);
            }
            catch (Exception e)
            {
                Log.Error($"SignalR app state provider that starts training session state throws an exception: {e.Message}.");
            }
        }

        public void SetTrainingSessionState(ITraining training)
        {
            ChangeTrainingSessionData("setTrainingSessionState", sessionData =>
            {
                // TrainingState is set before the phase. SetDataForPhase resets it to None only
                // for Loading, Countdown and Summary, so for Warmup, Cooldown and Active it
                // survives.
                sessionData.TrainingState = training.State.ToAppTrainingState();
                switch (training)
                {
                    case Training.Route.WarmupTraining _:
                        SetDataForPhase(sessionData, AppTrainingSessionPhaseType.Warmup);
                        break;
                    case Training.Route.CooldownTraining _:
                        SetDataForPhase(sessionData, AppTrainingSessionPhaseType.Cooldown);
                        break;
                    default:
                        SetDataForPhase(sessionData, AppTrainingSessionPhaseType.Active);
                        break;
                }
            });
        }

        public void SetTrainingSessionSummary(AppTrainingSessionSummaryData summaryData)
        {
            ChangeTrainingSessionData("setSessionSummary", sessionData =>
            {
                // The summary is set before the phase update. SetDataForPhase keeps it because the
                // phase is Summary. If the phase was already Summary, the new summary alone is not
                // a change and is neither stored nor sent.
                sessionData.Summary = summaryData;
                SetDataForPhase(sessionData, AppTrainingSessionPhaseType.Summary);
            });
        }

        /// <summary>
        /// Applies an edit to a clone rather than to the stored object. Editing the stored object
        /// in place would make StateEquals compare it with itself, so no change would be detected
        /// or sent. Exceptions from the edit are logged, and the stored state stays untouched.
        /// </summary>
        private void ChangeTrainingSessionData(string actionName, Action<AppTrainingSessionData> dataUpdate)
        {
            try
            {
                // Null when no session is active, as after construction or
                // EndTrainingSessionState. In that case every session edit is silently dropped.
                var sessionDataContext = CloneAppTrainingSessionData();
                if (sessionDataContext == null)
                {
                    return;
                }

                dataUpdate.Invoke(sessionDataContext);
                SetAppStateData(sessionDataContext);
            }
            catch (Exception e)
            {
                Log.Error($"SignalR app state provider training data session action '{actionName}' throws an exception: {e.Message}.");
            }
        }

        public void SetTrainingSessionTrainingState(TrainingState state)
        {
            ChangeTrainingSessionData("setTrainingSessionTrainingState", sessionData =>
            {
                sessionData.TrainingState = state.ToAppTrainingState();
            });
        }

        public void SetTrainingSessionPhase(AppTrainingSessionPhaseType phase)
        {
            ChangeTrainingSessionData("setTrainingSessionPhase", sessionData =>
            {
                SetDataForPhase(sessionData, phase);
            });
        }

        public void UpdateTrainingRideData(ITraining training)
        {
            var now = currentDateTimeProvider.GetNow();
            // Example: after a send at 10:00:00.000, a call at .400 is skipped and a call at .500
            // passes, because the check is strictly greater. Calls are also dropped outside the
            // Ride state or while the training is not running.
            if (lastSendState + delay > now || AppState.State != AppStateType.Ride || !training.IsRunning)
            {
                return;
            }

            // Only these three training types produce data. Any other type yields null, which
            // raises no event and leaves the throttle timestamp unchanged.
            AppTrainingData rideData = training switch
            {
                RouteTraining route => trainingDataFactory.CreateRideData(route),
                WorkoutTraining workout => trainingDataFactory.CreateRideData(workout),
                FreeRideTraining freeRide => trainingDataFactory.CreateRideData(freeRide),
                _ => null
            };

            if (rideData == null)
            {
                return;
            }

            RideDataChanged?.Invoke(this, new RideDataEventArgs(rideData));
            lastSendState = now;
        }

        /// <summary>
        /// Rider-based variant with the same throttle and Ride check but no running check. The main
        /// rider may be null.
        /// </summary>
        public void UpdateTrainingRideData(IRouteRider main, IEnumerable<IRouteRider> all)
        {
            var now = currentDateTimeProvider.GetNow();
            if (lastSendState + delay > now || AppState.State != AppStateType.Ride)
            {
                return;
            }
            
            var rideData = trainingDataFactory.CreateRideData(main, all);
            if (rideData == null)
            {
                return;
            }

            RideDataChanged?.Invoke(this, new RideDataEventArgs(rideData));
            lastSendState = now;
        }

        /// <summary>
        /// A positive value moves the session into the Countdown phase. A value of 0 or less only
        /// stores the value, and the next phase change then writes -1 to Countdown.
        /// </summary>
        public void SetCountdown(float timeToStart)
        {
            countdownTimeToStart = timeToStart;
            if (countdownTimeToStart > 0)
            {
                SetTrainingSessionPhase(AppTrainingSessionPhaseType.Countdown);
            }
        }

        public void SetVideoControlModeState(VideoControlMode videoControlMode)
        {
            ChangeTrainingSessionData("setVideoControlModeState", sessionData =>
            {
                // An unknown mode throws inside the edit. ChangeTrainingSessionData catches and
                // logs it, so the camera mode stays unchanged.
                sessionData.AppRideCameraMode = videoControlMode switch
                {
                    VideoControlMode.Front => AppRideCameraMode.Front,
                    VideoControlMode.Rear => AppRideCameraMode.Rear,
                    VideoControlMode.AutoPanorama => AppRideCameraMode.AutoPanorama,
                    _ => throw new ArgumentOutOfRangeException(nameof(videoControlMode), videoControlMode, null)
                };
            });
        }

        public void SetGuiState(bool guiVisible)
        {
            ChangeTrainingSessionData("setGuiState", sessionData =>
            {
                sessionData.GuiVisible = guiVisible;
            });
        }

        /// <summary>
        /// Replaces any current state with a fresh session in the Loading phase, using the session
        /// defaults for all other fields. It is not forced, so a session equal on the compared
        /// fields neither replaces nor re-sends the current one.
        /// </summary>
        private void StartTrainingSessionState(AppTrainingSessionType type, int itemId, int routeId)
        {
            countdownTimeToStart = -1;
            SetAppStateData(new AppTrainingSessionData
            {
                Phase = AppTrainingSessionPhaseType.Loading,
                Type = type,
                ItemId = itemId,
                RouteId = routeId
            }, false);
        }

        public void SetTrainingSessionDialog(AppTrainingSessionData.DialogType type)
        {
            ChangeTrainingSessionData("setTrainingSessionDialog", sessionData =>
            {
                sessionData.Dialog = type;
            });
        }

        /// <summary>
        /// Sets the phase together with the fields that depend on it: Countdown, TrainingState and
        /// Summary.
        /// </summary>
        private void SetDataForPhase(AppTrainingSessionData trainingSessionDataContext, AppTrainingSessionPhaseType phase)
        {
            if (countdownTimeToStart > 0 && phase == AppTrainingSessionPhaseType.Countdown)
            {
                // Seconds become whole milliseconds, for example 2.5 gives 2500. Halves round away
                // from zero.
                trainingSessionDataContext.Countdown = Convert.ToInt32(Math.Round(countdownTimeToStart * 1000, MidpointRounding.AwayFromZero));
            }
            else
            {
                trainingSessionDataContext.Countdown = -1;
            }
            
            trainingSessionDataContext.Phase = phase;
            // Loading, Countdown and Summary have no running training, so TrainingState is reset
            // to None. Other phases keep what the caller set.
            switch (trainingSessionDataContext.Phase)
            {
                case AppTrainingSessionPhaseType.Loading:
                case AppTrainingSessionPhaseType.Countdown:
                case AppTrainingSessionPhaseType.Summary:
                    trainingSessionDataContext.TrainingState = AppStateTrainingState.None;
                    break;
            }

            // Leaving the summary phase drops any previous summary so it is not sent again.
            if (phase != AppTrainingSessionPhaseType.Summary)
            {
                trainingSessionDataContext.Summary = null;
            }
        }

        /// <summary>
        /// Stores the new state only when it differs from the current one, then raises
        /// AppStateChanged on a change or when forced. A null state throws before anything is
        /// compared.
        /// </summary>
        private void SetAppStateData(AppStateData newAppState, bool forceSend = false)
        {
            if (newAppState == null)
            {
                throw new ArgumentNullException(nameof(newAppState));
            }

            // Differences only in Summary, Countdown or ConnectedSensors do not count as a change.
            // Such a state is neither stored nor sent unless the call is forced.
            var isEqual = AppStateDataHelper.StateEquals(appStateData, newAppState);
            if (!isEqual)
            {
                appStateData = newAppState;
            }
            
            if (forceSend || !isEqual)
            {
                AppStateChanged?.Invoke(this, new AppStateEventArgs(appStateData));
            }
        }

        private AppTrainingSessionData CloneAppTrainingSessionData()
        {
            // Null when the current state is not a session. Otherwise it returns an independent
            // JSON copy that is safe to edit.
            return (AppState as AppTrainingSessionData)?.Clone();
        }
    }
}
