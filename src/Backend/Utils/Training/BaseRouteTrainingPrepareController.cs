/*
 * Base class for preparing route-based training. It adds event validation and multiplayer lookup
 * on top of TrainingPrepareController. Methods with names ending in WithExit never report failure
 * by returning a value. Instead they throw EnterTrainingOrWatchException with a FailReason, a
 * technical message and localized text for the user. Subclasses call CheckEventWithExit early and
 * pass the refreshed event it returns on to the other helpers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.UI;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Utils.Training
{
    public abstract class BaseRouteTrainingPrepareController : TrainingPrepareController
    {
        private readonly EventManager eventManager;

        protected BaseRouteTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager,
            RouteManager routeManager, ARManager arManager, EventManager eventManager) : base(buildConfig, userManager,
            routeManager, arManager)
        {
            this.eventManager = eventManager;
        }

        /// <summary>
        /// Refreshes event data from API and performs checks
        /// </summary>
        protected async Task<EventData> CheckEventWithExit(TrainingPrepareSettingsData settings,
            Action<TrainingPrepareProgressState, float> progress, bool checkRegisteredUser, bool checkLateStart,
            bool checkStatus, bool checkTrainer, CancellationToken token)
        {
            // When no event is attached, this returns null straight away, with no progress report
            // and no checks.
            var isEvent = settings.EventData != null;
            if (!isEvent)
            {
                return null;
            }

            progress?.Invoke(TrainingPrepareProgressState.LoadingEventData, 0f);
            
            // Server time is needed for the late-start check below, so this is checked before any
            // API request is made.
            if (!eventManager.ServerTimeSynchronized)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    "Server time not synchronized.",
                    I18n.Other.Get("netMultiplayerConnectionFail"));
            }

            //refresh event info from server (it may be changed before loading training screen)
            EventData eventData = null;
            // Only races and group rides are refreshed. Any other event type leaves eventData null
            // and fails at the null check below.
            switch (settings.EventData.Type)
            {
                case EventType.Race:
                    eventData = await eventManager.GetOnlineRaceDetailFromApi(settings.EventData.Id, settings.Sport, token);
                    break;
                case EventType.GroupRide:
                    eventData = await eventManager.GetGroupRideDetailFromApi(settings.EventData.Id, token);
                    break;
            }

            // If cancellation was requested during the fetch, this throws
            // OperationCanceledException here, before any validation runs.
            token.ThrowIfCancellationRequested();

            if (eventData == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Failed to refresh event data before start. [{settings.EventData.Name} - {settings.EventData.Id} ]",
                    I18n.Dashboard.Get("onlineRaceDataDownloadFailedErrorMessage"));
            }

            if (checkStatus && eventData.Status == EventStatus.Finished)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Event {eventData.Id} already finished",
                    I18n.Dashboard.Get("onlineRaceAlreadyFinishedErrorMessage"));
            }

            // This is null when the event has no racer list or the current user is not on it.
            var riderData = eventData.Racers?.FirstOrDefault(x => x.UserId == user.Id);
            // The registration checks run only when both checkStatus and checkRegisteredUser are
            // true.
            if ((checkStatus && checkRegisteredUser) && riderData == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"User [{user.Id}] is not registered to race {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceUserNotRegisteredMessage"));
            }

            // The condition is the same as in the previous check, which has already thrown for a
            // null riderData, so riderData is non-null here.
            if ((checkStatus && checkRegisteredUser) && riderData.Status == EventRiderStatus.Finished)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Rider {user.Id} already finished online race {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceRiderAlreadyFinishedErrorMessage"));
            }

            // For example, with a server time of 10:05:00 and a start of 10:00:00, timeFromStart
            // is 300. If 120 seconds of late start are allowed, the rider is rejected unless their
            // status is Running. A rider who is not registered has a null status and is also
            // rejected.
            var timeFromStart = (eventManager.ServerTimeUtc - eventData.StartTimeUtc).TotalSeconds;
            if (checkLateStart && timeFromStart > eventData.AllowedLateStartSeconds)
            {
                if (riderData?.Status != EventRiderStatus.Running)
                {
                    throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                        $"Late start not allowed {eventData.AllowedLateStartSeconds} after race start",
                        I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage"));
                }
            }

            // This fails only when the event requires smart trainers and the settings report no
            // resistance controller.
            if (checkTrainer && eventData.SmartTrainersOnly && !settings.HasResistanceController)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Smart trainer is required for given online race {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceRequiresSmartTrainerWarn"));
            }

            return eventData;
        }

        /// <summary>
        /// Loads multiplayer server info for online race
        /// </summary>
        protected async Task<MultiplayerServerInfo> GetOnlineRaceMultiplayerServerWithExit(
            TrainingPrepareSettingsData settings, CancellationToken token)
        {
            // The event is dereferenced here, so callers must make sure settings.EventData is not
            // null.
            var multiplayer = await MultiplayerServerInfoDownloader.GetOnlineRace(settings.Sport, settings.EventData.Id, token);
            token.ThrowIfCancellationRequested();
            // A null result always ends in an exception with MultiplayerServerCheckFailed.
            if (multiplayer == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.MultiplayerServerCheckFailed,
                    $"Downloading multiplayer server info failed for online race :{settings.EventData.Id}",
                    I18n.Dashboard.Get("multiplayerConnectionFailedErrorMessage"));
            }

            return multiplayer;
        }

        protected static Route.Detail.RouteDetailData CheckAndCreateMultiLapRoute(Route.Detail.RouteDetailData route,
            EventData eventData)
        {
            // Single-lap events and a null event return the same route object, unchanged.
            if (eventData != null && eventData.IsMultiLap)
            {
                return MultiLapRouteUtils.CreateMultiLapRouteDetail(route, eventData.Laps);
            }

            return route;
        }
    }
}
