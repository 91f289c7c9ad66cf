/*
 * Checks the requested route training and builds its TrainingScreenSettings. It checks the
 * subscription, refreshes and validates any attached event, and then loads the route, AR data,
 * multiplayer server, split results and virtual partners in sequence. A final switch on the event
 * type picks a group ride, a race, a time trial or a free training. Failed checks throw the base
 * class's entry exceptions, while optional data that fails to load becomes null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using PeldaRia.AR;
using PeldaRia.Configurations;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.Backend.Utils.Training
{
    /// <summary>
    /// Class for checking and creating TrainingScreenSettings for Training screens
    /// </summary>
    public class RouteTrainingPrepareController : BaseRouteTrainingPrepareController
    {
        private readonly ILiveSegmentManager liveSegmentManager;
        private readonly VirtualPartnerManager virtualPartnerManager;

        private readonly IUserManager userManager;

        public RouteTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager,
            RouteManager routeManager, ARManager arManager, EventManager eventManager, ILiveSegmentManager liveSegmentManager)
            : base(buildConfig, userManager, routeManager, arManager, eventManager)
        {
            this.liveSegmentManager = liveSegmentManager;
            this.userManager = userManager;
            // The manager is created here from the user manager and is used only to load virtual
            // partners and personal-best partners.
            virtualPartnerManager = new VirtualPartnerManager(userManager);
        }

        public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(
            TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            // This runs before the event is refreshed, so free access is read from the event data
            // as the caller passed it in.
            CheckSubscriptionWithExit(settings);
            // All four event checks are enabled here. The result is null when no event is
            // attached.
            settings.EventData = await CheckEventWithExit(settings, progress, true, true, true, true, token);

            //Override routeId when loading online event
            if (settings.EventData != null)
            {
                // When there is an event, its route replaces the requested one, so the route, AR
                // and multiplayer loads below all use the event's route.
                settings.RouteId = settings.EventData.RouteId;
            }

            var route = await CheckRouteWithExit(settings.RouteId, progress, token);
            var ar = await LoadArDataWithExit(route, progress, token);
            var multiplayer = await GetTrainingMultiplayerWithExit(settings, progress, token);
            // Both loaders return null when an event is attached, so races and group rides never
            // receive split results or virtual partners.
            var splitResults = await LoadSplitResults(settings, progress, token);
            var virtualPartners = await LoadVirtualPartnersAndActivities(settings, progress, token);

            switch (settings.EventData)
            {
                // This case must stay ahead of default, because default would otherwise treat a
                // group ride as a race.
                case GroupRideData groupRideData:
                    return TrainingScreenSettings.CreateGroupRide(route, ar, multiplayer, groupRideData, settings.SessionId);
                case null:
                {
                    // Race mode without an event is a time trial, which uses split results and
                    // always tries to load live segments.
                    if (settings.RaceMode)
                    {
                        var liveSegments = await LoadLiveSegments(settings, token);
                        return TrainingScreenSettings.CreateTimeTrial(route, ar, multiplayer, splitResults, liveSegments, virtualPartners, settings.TrialChallengeTask, settings.SessionId);
                    }
                    else
                    {
                        // Free training loads live segments only when LiveSegmentsDevMode is on;
                        // otherwise it passes null.
                        var liveSegments = AppConfig.LiveSegmentsDevMode
                            ? await LoadLiveSegments(settings, token)
                            : null;
                           
                        return TrainingScreenSettings.CreateTraining(route, ar, multiplayer, liveSegments, virtualPartners, settings.TrialChallengeTask, settings.SessionId);
                    }
                }
                default:
                {
                    // Any other event is built as a race, with the route expanded into laps when
                    // the event is multi-lap.
                    var routeWithMultiLapEmulation = CheckAndCreateMultiLapRoute(route, settings.EventData);
                    return TrainingScreenSettings.CreateRace(routeWithMultiLapEmulation, ar, multiplayer,
                        settings.EventData, null, settings.SessionId);
                }
            }
        }

        /// <summary>
        /// Events with free access skip the check, and so does the Running sport. Everything else
        /// goes through the base subscription check, which may throw.
        /// </summary>
        protected override void CheckSubscriptionWithExit(TrainingPrepareSettingsData settings)
        {
            //subscription required for race event
            if (settings.EventData?.FreeAccess ?? false)
            {
                return;
            }
            
            //ignore subscription check for Running!
            if (settings.Sport == SportProfile.Running)
            {
                return;
            }

            base.CheckSubscriptionWithExit(settings);
        }

        private async Task<List<RouteSplitResultData>> LoadSplitResults(TrainingPrepareSettingsData settings,
            Action<TrainingPrepareProgressState, float> progress,
            CancellationToken token)
        {
            // Split results are loaded only for race mode without an event, and never for Running.
            if (!settings.RaceMode || settings.EventData != null)
            {
                return null;
            }
            
            //ignore splits for Running, not supported yet
            if (settings.Sport == SportProfile.Running)
            {
                return null;
            }

            progress?.Invoke(TrainingPrepareProgressState.LoadingSplitResults, 0f);
            var res = await RouteManager.GetSplitResults(settings.RouteId, token);
            token.ThrowIfCancellationRequested();
            // A null response from the API stays null instead of becoming an empty list.
            return res?.ToList();
        }

        /// <summary>
        /// Events get no virtual partners and return null. Otherwise the route's partners are
        /// loaded, and the user's personal best is added when that setting is on.
        /// </summary>
        private async Task<Dictionary<VirtualPartnerData, ActivityApiData>> LoadVirtualPartnersAndActivities(
            TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            //don't load virtual partners for event training
            if (settings.EventData != null)
            {
                return null;
            }

            progress?.Invoke(TrainingPrepareProgressState.LoadingVirtualPartners, 0f);
            var virtualPartners = await virtualPartnerManager.LoadVirtualPartnersAndActivities(settings.RouteId, token);
            
            if (userManager.GetSettings().PersonalBestVirtualRider)
            {
                var virtualPersonalBest = await virtualPartnerManager.LoadVirtualPersonalBestPartnerAndActivity(settings.RouteId, token);
                foreach (var bestAct in virtualPersonalBest.Data)
                {
                    // use self jersey
                    bestAct.Key.JerseyId = user.JerseyId;
                    virtualPartners.Add(bestAct.Key, bestAct.Value);
                }
            }

            // A failed load only shows a six-second warning at the bottom of the screen.
            // Preparation continues with whatever data was loaded.
            if (!virtualPartners.IsValid)
            {
                FlashMessageFactory
                    .CreateWarning(I18n.Dashboard.Get("downloadingVirtualPartnersFailedErrorMessage"),
                        FlashMessageLocation.Bottom, 6f)
                    .Show();
            }

            return virtualPartners.Data;
        }

        private async Task<MultiplayerServerInfo> GetTrainingMultiplayerWithExit(TrainingPrepareSettingsData settings,
            Action<TrainingPrepareProgressState, float> progress,
            CancellationToken token)
        {
            progress?.Invoke(TrainingPrepareProgressState.SettingMultiplayer, 0f);

            //get settings from event
            if (settings.EventData != null)
            {
                // The event path throws when no server is found, but the plain route path below
                // returns a null server without throwing.
                return await GetOnlineRaceMultiplayerServerWithExit(settings, token);
            }

            var multiplayer = await MultiplayerServerInfoDownloader.GetRoute(settings.Sport, settings.RouteId, token);
            token.ThrowIfCancellationRequested();
            return multiplayer;
        }

        private async Task<RouteLiveSegments> LoadLiveSegments(TrainingPrepareSettingsData settings,
            CancellationToken token)
        {
            //Running is not supported
            if (settings.Sport != SportProfile.Cycling)
            {
                return null;
            }

            var liveSegments = await liveSegmentManager.GetLiveSegmentsAsync(settings.RouteId, token);
            token.ThrowIfCancellationRequested();
            return liveSegments;
        }
    }
}
