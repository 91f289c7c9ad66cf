/*
 * Runs a route ride screen: it builds a plain route, online race or group ride training from the
 * screen settings, then wires splits, virtual partners, ghost and test riders, live segments and a
 * multiplayer network controller around that training. Update advances all of these once per
 * frame. A ride can pass through a warm-up, a start countdown, the main training and a cool-down,
 * and the warmUp, coolDown and countDown fields carry that phase from frame to frame. Finishing or
 * closing removes the training and network handlers, sends analytics and builds the activity, then
 * shows the activity detail screen unless the rider chose to ride the next route. Companion-app
 * messages reuse the same pause, lap, stop and pin-drag paths as the on-screen controls.
 */
#define NLOG_ALL

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using Caliburn.Micro;
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Recombee;
using Sydenor.Backend.Recombee.Models;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Monitoring;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Braze;
using Sydenor.UI.Braze.Data.CustomEvent;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Device;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using UnityEngine;
using UnityEngine.Events;
using RiderWrapper = Sydenor.UI.Training.RidersList.RiderWrapper;
using Vector2 = UnityEngine.Vector2;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Training.LiveSegment;
using Debug = UnityEngine.Debug;
using Sydenor.Backend.Onboarding;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Video;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using Sydenor.UI.Activity;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Factories;
using PeldaRia.Utils.Units;
using Sydenor.UI.Training.Magnet;
using Sydenor.Backend.Training.Monitoring;
using I18n = Sydenor.I18n;
using PeldaRia.UI;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Takes companion-app messages through Caliburn.Micro's IHandle. The generic ChangePosition
    /// message has its own handler, and the plain action handler ignores the ChangePosition action.
    /// </summary>
    public class TrainingScreenController : BaseRouteTrainingScreenController, 
        IHandle<CompAppActionMessage>,
        IHandle<CompAppConnectionMessage>,
        IHandle<CompAppActionMessage<CompAppChangePositionData>>
    {
        /// <summary>
        /// DateTime.MinValue means no pin drag is pending. After a drag, UpdateVideoPlayerControl
        /// turns video position updates back on once 0.5 s have passed since this time, then resets
        /// the field to MinValue.
        /// </summary>
        private DateTime lastDistanceChanged = DateTime.MinValue;
        
        /// <summary>
        /// Sets the length of the countdown before a non-event race. For events it is also the
        /// number of seconds before the start at which the countdown dialog gives way to the
        /// on-screen countdown.
        /// </summary>
        private const int CountDownTimeSeconds = 5;
        /// <summary>
        /// CheckNetworkLatency compares networkController.ClientLatency with this limit once per
        /// second.
        /// </summary>
        private const int MaxClientLatency = 600;
        /// <summary>
        /// The number of consecutive over-limit checks to allow before warning. The warning shows
        /// when the counter passes this value, so with 10 it appears on the 11th consecutive slow
        /// check and the counter then starts again.
        /// </summary>
        private const int LatencyWarningDisplayInterval = 10;
        
        /// <summary>
        /// float.MinValue means no countdown has begun. InitRaceCountdown replaces the value only
        /// while it is still float.MinValue. UpdateWarmup treats any other value as the signal to
        /// finish the warm-up.
        /// </summary>
        private float countDown = float.MinValue;
        /// <summary>
        /// Holds DateTime ticks. CheckNetworkLatency skips any call less than 10,000,000 ticks (one
        /// second) after the previous check.
        /// </summary>
        private long lastLatencyCheckTimestamp;
        private int latencyOverMaximumCounter;

        private DeviceSetManager deviceSetManager;
        private IRecombeeManager recombeeManager;
        private RouteManager routeManager;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private BrazeController brazeController;
        private ITrainingNetworkMonitoring trainingNetworkMonitoring;
        private bool resumeTrainingOnForeground;

        /// <summary>
        /// Stays null when InitSplits does not call SetSplitResults, for example in a plain free
        /// ride with no drafting. Every split path checks for null and does nothing in that case.
        /// </summary>
        private SplitsChecker splitsChecker;
        /// <summary>
        /// UpdateOnlineRaceTimeSync restarts server time synchronisation when the current sync
        /// would expire within this span.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);
        private List<RouteDetailSplitData> splits;
        private WarmupTraining warmUp;
        private CooldownTraining coolDown;
        /// <summary>
        /// Fastest lap of a multi-lap race so far, compared by MovingTime. It feeds the lap view
        /// and the multi-lap result shown on the activity detail screen.
        /// </summary>
        private Lap multiLapBestLap;

        /// <summary>
        /// Only RideNext sets this. It makes CreateActivityAndShowDetailScreen send training
        /// analytics and return without pushing the detail screen.
        /// </summary>
        private bool skipActivityDetailScreen;
        /// <summary>
        /// Rider add and remove events set this flag. UpdateRidersListIfNeeded rebuilds the list at
        /// most once per frame and then clears it.
        /// </summary>
        private bool needsUpdateRidersList;
        private UnitSystem unitSystem;

        private IOnboardingManger onboardingManger;
        /// <summary>
        /// Time.time when Start ran. FinishTrainings subtracts it to get the elapsed screen time
        /// for the power-availability ratio.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Seconds in which the main rider had a power value that was not NaN. UpdateTelemetry adds
        /// to it each frame.
        /// </summary>
        private float powerAvailableTime;
        
        private TrainingScreenBase Screen => screen as TrainingScreenBase;
        private RouteTraining Training => training as RouteTraining;
        private EventData OnlineRace => settings.EventData;
        private GroupRideData GroupRide => settings.GroupRide;
        private GroupRideTraining GroupRideTraining => training as GroupRideTraining;
        private RouteGhostRidersController GhostRidersController => ghostRidersController as RouteGhostRidersController;
        /// <summary>
        /// Returns the online race when there is one, otherwise the group ride cast to EventData.
        /// It is null in a plain ride, so SecondsToStart can only be used in event modes.
        /// </summary>
        private EventData EventData => OnlineRace ?? (EventData) GroupRide;
        /// <summary>
        /// Outside event mode, a race always gives true. Otherwise the value follows the online
        /// race's Drafting flag and is false when there is no online race. For example, a plain
        /// ride (no event, no race) takes the first branch, finds OnlineRace null and gives false.
        /// </summary>
        private bool TimeTrailMode => (EventMode || !RaceMode) ? OnlineRace?.Drafting ?? false : true;

        public bool JustRide => !EventMode && !RaceMode;
        public bool TrainingRunning => Training.IsRunning;
        public bool RaceMode => settings.RaceMode;
        public bool OnlineRaceMode => settings.EventData != null;
        public bool GroupRideMode => settings.GroupRide != null;
        public bool TutorialMode => settings.TutorialMode;
        
        
        /// <summary>
        /// Uses the non-short-circuit |, so all three operands are evaluated. Any one of them
        /// enables the warm-up, and CoolDownEnabled below uses the same test.
        /// </summary>
        public bool WarmUpEnabled => TimeTrailMode | RaceMode | GroupRideMode;
        public bool CoolDownEnabled => TimeTrailMode | RaceMode | GroupRideMode;
        /// <summary>
        /// Offering the next route needs both a free ride and the user setting.
        /// </summary>
        public bool RideNextEnabled => JustRide && userSettings.RideNextEnabled;

        /// <summary>
        /// Falls back to a road bike when no bike device set is selected.
        /// </summary>
        private BikeType SelectedBikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Road;
        
        public ValueTuple<double, double, double> CareerInfoDebugValues =>
            (Training.MainRider.EstimatedFtp,
                Training.MainRider.CareerFtp,
                Training.MainRider.CareerIntensityFactor);
        

        /// <summary>
        /// Drafting is never on outside cycling and is always on in a group ride. An online race
        /// follows its Drafting flag, and any other ride drafts only when it is not a race.
        /// </summary>
        private bool DraftingEnabled
        {
            get
            {
                if (SelectedSportProfile != SportProfile.Cycling)
                    return false;

                if (GroupRideMode)
                    return true;

                return OnlineRaceMode ? OnlineRace.Drafting : !RaceMode;
            }
        }

        /// <summary>
        /// Magnet mode applies only to a group-ride follower: the ride must be in Magnet mode, the
        /// main rider must not be the leader, and the training must be a GroupRideTraining. The
        /// leader therefore never sees the magnet view.
        /// </summary>
        private bool UseMagnetMode => GroupRideMode && GroupRide.Mode == Sydenor.Backend.Event.GroupRideMode.Magnet &&
                                      !GroupRide.LeaderId.Equals(Training?.MainRider?.UserId) &&
                                      GroupRideTraining != null;

        public TrainingAltitudeChartController AltitudeChartController { get; set; }
        
        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
        
        public CurrentValuesViewController CurrentValuesViewController { get; set; }
        
        public Sydenor.UI.Training.NearbyRiders.NearbyRidersController NearbyRidersController { get; set; }
        
        public StatisticsController StatisticsController { get; set; }
        
        public Splits.SplitResultsViewController SplitsController { get; set; }
        
        public float UIScale => userManager.GetSettings().UIScale;

        /// <summary>
        /// Positive before the event start and negative after it. The value is measured against
        /// eventManager's server clock, not the local clock.
        /// </summary>
        private double SecondsToStart =>
            (EventData.StartTimeUtc - eventManager.ServerTimeUtc).TotalSeconds;

        protected override bool AllowsSydenorPointsUpdate => true;
        
        
        /// <summary>
        /// Passed to every training created here (main, warm-up and cool-down), to the network
        /// monitoring send and to frame-rate monitoring, so they can be tied to one session.
        /// </summary>
        public Guid TrainingSessionId { get; private set; }

        /// <summary>
        /// SplitsChecker.SplitPassed calls this. It refreshes the split view in "just passed" mode,
        /// records the split time on the training and, in an online race, reports the time to the
        /// server. At a lap-finish split of a multi-lap race it also records and shows a lap.
        /// </summary>
        private void OnRiderPassSplit(int splitIndex)
        {
            // Splits can exist without a checker when InitSplits set no results.
            if (splitsChecker == null) return;

            var split = splitsChecker.GetSplit(splitIndex);
            var splitResults = splitsChecker.GetSplitResults(splitIndex);
            var trainingTime = GetTrainingTime();

            log.Info($"Rider passed split, index: {splitIndex}, time: {trainingTime}, results: {splitResults != null}");
            
            if (SplitsController != null)
                SplitsController.UpdateSplit(split, splitResults, Training.MainRider, trainingTime, true, OnlineRaceMode);

            Training.SetSplitResult(split.Distance, trainingTime);

            // Only a real split index is sent to the race server. An index of -1 is not reported.
            if (networkController is NetworkControllerRaceRide raceRide && splitIndex != -1)
                raceRide.SetSplitResult(splitIndex, Training.MainRider.UserId, TimeSpan.FromSeconds(trainingTime));
            
            // Multilap race
            if (IsMultiLap && split.IsLapFinish)
            {
                // OnlineRace is read here because IsMultiLap applies to online races. InitView
                // also divides by OnlineRace.Laps under the same condition.
                var lapsTotal = OnlineRace.Laps;
                // With 3 laps, LapFinishIndex 2 gives 2 + 1 == 3, so this is the final lap.
                // LapFinishIndex 0 is the end of lap 1.
                var lapEnd = split.LapFinishIndex + 1 == lapsTotal;
                var lap = CreateLap();
                if (lap != null)
                {
                    // The best lap is replaced only when the new lap has a shorter MovingTime. On
                    // the first lap the best is still null, so the lap is shown without a best,
                    // and the check below then makes it the best.
                    if (multiLapBestLap != null && multiLapBestLap.MovingTime > lap.MovingTime)
                        multiLapBestLap = lap;
                    Screen.ShowLap(lap, multiLapBestLap, split.LapFinishIndex + 1, lapsTotal);
                }
                // After the final lap the lap indicator is hidden. Otherwise it moves to the next
                // lap number: LapFinishIndex 0 of 3 laps shows "2 of 3".
                if (lapEnd)
                    Screen.TrainingTimeView.ShowLapIndicator(false);
                else
                    Screen.TrainingTimeView.SetLapIndicator(split.LapFinishIndex + 2, lapsTotal);
                
                if (multiLapBestLap == null)
                    multiLapBestLap = lap;
            }
        }

        /// <summary>
        /// Resolves backend services from the IoC container. BrazeController is looked up in the
        /// scene and may be null, which is why its later use is null-conditional.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("training");
            deviceSetManager = IoC.Get<DeviceSetManager>();
            routeManager = IoC.Get<RouteManager>();
            recombeeManager = IoC.Get<IRecombeeManager>();
            onboardingManger = IoC.Get<IOnboardingManger>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();

            brazeController = FindObjectOfType<BrazeController>();
        }

        /// <summary>
        /// Sets up the charts and the drafting indicator, then picks the first phase. An event
        /// starts with a warm-up until the server clock reaches the start time, or goes straight to
        /// training on a late join. Other modes warm up when warm-up is enabled, or start straight
        /// away if the rider is already moving.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            startTime = Time.time;

            // The view-change button exists only on the desktop screen. The click only records
            // analytics, and the view switch itself is handled by the screen.
            if (screen is TrainingScreenDesktop trainingScreen)
            {
                trainingScreen.ChangeViewButton.OnClick.AddListener(() =>
                {
                    screenAnalytics.ViewChangeClick();
                });
            }

            //Init chart
            {
                // The detail chart gets the AR 360 flag when an AR controller exists. The main
                // chart gets the training's race flag instead.
                DetailAltitudeChartController.SetData(RouteData, unitSystem, 
                    arController != null && arController.AR360Version);
                AltitudeChartController.SetData(RouteData, unitSystem, false, Training.Race);

                // Strava live segments are drawn on the chart only when the live segments
                // controller was created and has segments.
                if (liveSegmentsController?.Segments != null)
                {
                    AltitudeChartController.SetStravaLiveSegments(liveSegmentsController.Segments);
                }
            }
            
            //Init drafting
            {
                // Drafting positions are set once at start. UpdateDrafting switches the indicator
                // on or off each frame.
                if (DraftingEnabled)
                    Screen.DraftingIndicatorView.SetDraftingPositions(1.0f, 15, 3);
            }
            
            //Init warmup / cooldown
            if (EventMode)
            {
                // The warm-up lasts until UpdateCountDown sets countDown within the final seconds
                // before the start. UpdateWarmup then finishes it.
                if ((EventData.StartTimeUtc - eventManager.ServerTimeUtc).TotalMilliseconds > 0)
                {
                    StartWarmUp();
                }
                else
                {
                    StartTraining();
                }
            }
            else if (WarmUpEnabled)
            {
                // A non-event ride with warm-up enabled (a race, a group ride or a TimeTrailMode
                // ride) always starts with a warm-up, even if the rider is already moving.
                StartWarmUp();
            }

            else if (movingChecker.IsActive)
            {
                // With no warm-up and a rider who is not moving yet, nothing starts here.
                // OnMovingChanged and TryAutoStartTraining take over from this point.
                StartTraining();
            }
            
            if (!EventMode)
            {
                // Events have no continue-or-restart choice, so the dialog is checked only for
                // other rides.
                Screen.CheckAndUpdateContinueOrRestartDialog(movingChecker.IsActive);
            }

            // Every ride opens in map view. In tutorial mode, UpdateViewMode switches to video
            // once the video is prepared.
            ViewMode = TrainingViewMode.Map;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void ShowDeviceScreen()
        {
            // Builds the paired-devices screen for the current sport profile and pushes it on top
            // of the training screen.
            var screen = PairedDevicesScreenFactory.CreateScreen(SelectedSportProfile, BuildConfig.IsLorvavoApp, false);
            ScreensController.Push(screen);
        }
        
        
        /// <summary>
        /// Stores the session id before base.Initialize so that trainings created during
        /// initialisation get it. InitSplits must run before SetMultiplayer, because the race
        /// network controller receives splits.ToArray(). InitTutorial runs after the current values
        /// view is created.
        /// </summary>
        public override void Initialize(TrainingScreenSettings settings)
        {
            TrainingSessionId = settings.SessionId;
            base.Initialize(settings);
            
            unitSystem = userManager.GetUser().UnitSystem;

            InitSplits();
            InitView();
            InitVirtualPartners();
            InitVirtualGroupRideLeader();
            SetMultiplayer(settings.MultiplayerServerInfo);
            
            Screen.CreateCurrentValuesView();
            
            InitTutorial();

            playbackHelper = new TrainingPlaybackHelper(video, arController);
        }

        /// <summary>
        /// Returns the route to offer after this one, or null when there is no recommendation or
        /// the route detail cannot be fetched.
        /// </summary>
        public async Task<RouteInfoData> GetRideNextRoute()
        {
            RouteDetailData nextRouteDetail;
            if (TutorialMode)
            {
                // The tutorial always continues with one fixed route id and does not ask Recombee
                // for a recommendation.
                nextRouteDetail = await routeManager.GetFreshRouteDetailAsync(80467, CancellationToken.None);
            }
            else
            {
                // Asks Recombee for a recommendation based on the current route id. The returned
                // SydenorId is then loaded as a fresh route detail.
                RecombeeResult<RecombeeItemData> nextRouteResult =
                    await recombeeManager.RecommendRideNextRoute(settings.Route.Id.ToString(), null);
                if (nextRouteResult == null)
                    return null;
            
                nextRouteDetail = await routeManager.GetFreshRouteDetailAsync((int)nextRouteResult.Result.SydenorId, CancellationToken.None);
            }

            return nextRouteDetail?.RouteInfo;
        }

        /// <summary>
        /// Setting skipActivityDetailScreen first means the close path sends analytics without
        /// pushing the activity detail screen. The dashboard then selects the next route and starts
        /// a free ride on it.
        /// </summary>
        public void RideNext(RouteInfoData nextRoute)
        {
            skipActivityDetailScreen = true;
            FinishTraining();
            Close();

            DashboardScreenController dashboardScreen = ScreensController.GetComponentInChildren<DashboardScreenController>(true);
            dashboardScreen.SetRoute(nextRoute);
            messenger.PublishOnUIThread(new RouteSelectedMessage(nextRoute.Id, SportProfile.Cycling,
                nextRoute, RouteSelectionContext.DashboardRoute));
            dashboardScreen.StartJustRide(); 
        }

        /// <summary>
        /// Adds the drafting and tutorial flags to the training analytics that the base class sets
        /// up.
        /// </summary>
        protected override void InitTrainingAnalytics()
        {
            base.InitTrainingAnalytics();
            trainingAnalytics.SetDraftingEnabled(DraftingEnabled);
            trainingAnalytics.SetExecutedByTutorial(TutorialMode);
        }

        protected override void InitScreenAnalytics()
        {
            // The warm-up, cool-down and auto-stop flags start false. StartWarmUp, StartCoolDown
            // and CheckLongInactivityAndClose set them to true when those phases happen.
            screenAnalytics = new TrainingScreenAnalytics("TrainingScreen");
            screenAnalytics.Race(RaceMode); 
            screenAnalytics.AR(ArData != null);
            screenAnalytics.WarmUp(false);
            screenAnalytics.CoolDown(false);
            screenAnalytics.AutoStop(false);
        }

        /// <summary>
        /// Builds splits from the route data. An online race starts with empty results, which the
        /// race server fills in through OnlineRaceNetworkController_OnSplitDataChanged. Other cases
        /// get no SplitsChecker, so split handling stays off.
        /// </summary>
        private void InitSplits()
        {
            splits = RouteUtils.InitSplitsFromRoute(RouteData);
            if (OnlineRace != null)
            {
                SetSplitResults(null);
            }
            else if (!EventMode && TimeTrailMode) //Race is unique case, split results cannot be evaluated for offline ride
            {
                SetSplitResults(settings.SplitResults);
            }
        }

        private void InitTutorial()
        {
            // Outside tutorial mode the tutorial view is never created.
            if (!TutorialMode) return;
            Screen.InitTutorialView();
            Screen.TutorialView.Controller.Initialize(Training);
            // The tutorial reports each shown message index to OnTutorialMessageShown, which adds
            // the tutorial ghost riders at index 2.
            Screen.TutorialView.Controller.MessageShown = OnTutorialMessageShown;
        }
        
        
        /// <summary>
        /// Creates the training for the ride type: an online race, a group ride, or a route ride
        /// with the race flag. It then hooks the rider add and remove events and registers existing
        /// riders with the update resolver.
        /// </summary>
        protected override void InitTraining()
        {
            if (OnlineRace != null)
            {
                var bikeType = SelectedBikeType;
                // An online race with drafting does not allow a time-trial bike. The rider is
                // switched to a road bike with road bike weight, and DoFinishTraining restores the
                // selected bike's weight.
                if (OnlineRace.Drafting && SelectedBikeType == BikeType.TimeTrial)
                {
                    bikeType = BikeType.Road;
                    DeviceEnvironment.GetInstance().BikeWeight = BikeType.Road.BikeWeight();
                    Screen.ShowTimeTrialBikeNotAllowed();
                }

                training = trainingManager.CreateOnlineRaceTraining(RouteData, OnlineRace, SelectedSportProfile,
                    bikeType, TrainingSessionId);
            }
            else if (GroupRide != null)
            {
                training = trainingManager.CreateGroupRiderTraining(RouteData, GroupRide, 
                    SelectedBikeType, TrainingSessionId);
            }
            else
            {
                training = trainingManager.CreateRouteTraining(RouteData, SelectedSportProfile,
                    SelectedBikeType, RaceMode, TrainingSessionId);
            }

            // These handlers are removed again in DoFinishTraining.
            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;

            // Riders present at creation are registered here. Riders added later reach the
            // resolver through Training_RiderAdded.
            foreach (var rider in Training.AllRiders)
                updateResolver.AddRider(rider);

            // Only a free ride outside the tutorial, on a route whose completion is InProgress,
            // offers to continue from the saved position.
            if (JustRide && !TutorialMode && routeManager.GetRouteCompletion(routeManager.GetRouteInfo(Training.RouteId)) == RouteCompletion.InProgress)
            {
                Screen.ShowContinueOrRestartDialog();
            }
        }

        protected override void InitMovingChecker()
        {
            // The moving checker watches the main rider with a one-second TimeSpan and reports
            // moving changes to OnMovingChanged. CheckLongInactivityAndClose also reads its
            // IsLongInactive flag.
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, TimeSpan.FromSeconds(1))
            {
                ActivityChangedAction = OnMovingChanged
            };
        }
        
        
        protected override void InitVideo()
        {
            base.InitVideo();
            // The video follows the main rider. The desktop view-change button is active only when
            // there is a video.
            if (video != null)
                video.Rider = Training?.MainRider;
            if (Screen is TrainingScreenDesktop trainingScreen)
                trainingScreen.ChangeViewButton.Active = video != null;
        }

        /// <summary>
        /// Creates ghost riders only once, only for cycling, never in an online race or group ride,
        /// and only with an AR controller. In tutorial mode the tutorial riders are held back until
        /// OnTutorialMessageShown adds them.
        /// </summary>
        protected override void InitGhostRidersController()
        {
            if (ghostRidersController != null)
                return;

            if (SelectedSportProfile != SportProfile.Cycling)
                return;

            if (OnlineRaceMode || GroupRideMode)
                return;

            if (arController == null)
                return;
            
            bool addTutorialRidersOnStart = !TutorialMode;
            ghostRidersController = new RouteGhostRidersController(training, addTutorialRidersOnStart);
        }

        /// <summary>
        /// Test riders need the global permission, cycling and a non-tutorial ride, and they are
        /// created only once.
        /// </summary>
        protected override void InitTestRidersController()
        {
            if (!BaseTestRidersController.TestRidersAllowed)
                return;
            
            if (testRidersController != null)
                return;
            
            if (SelectedSportProfile != SportProfile.Cycling)
                return;

            if (TutorialMode)
                return;
            
            testRidersController = new RouteTestRidersController(training, userSettings);
        }

        /// <summary>
        /// The live segments controller is created once, for cycling rides whose settings carry
        /// live segments.
        /// </summary>
        protected override void InitLiveSegmentsController()
        {
            if (liveSegmentsController != null)
                return;

            if (SelectedSportProfile != SportProfile.Cycling)
                return;

            if (settings.LiveSegments == null)
                return;

            // The Strava connection type is recorded even when there are no segments, so the
            // activity results can still report it.
            StravaConnectionType = settings.LiveSegments.ConnectionType;

            if (settings.LiveSegments.Segments.IsNullOrEmpty())
                return;
            
            liveSegmentsController = new LiveSegmentsController(Training, settings.LiveSegments,
                userManager, messenger)
            {
                SegmentFinished = (segment, segmentResult) =>
                {
                    // The AR celebration is always triggered. It animates only when live segments
                    // are enabled and the result beat either the best time or the rider's personal
                    // record.
                    var animate = liveSegmentsController.LiveSegmentsEnabled && (segmentResult.OvercomeBest || segmentResult.OvercomePr);
                    arController.TriggerLiveSegmentCelebration(animate);
                }
            };
            
        }

        /// <summary>
        /// Prepares the views for the ride mode: chart length and pin dragging, update resolvers,
        /// the pause, lap and main buttons, and the initial lap number for multi-lap races.
        /// </summary>
        private void InitView()
        {
            // Online races have no find-rider view. Later code checks Screen.FindRiderView for
            // null.
            if (OnlineRace != null)
                Destroy(Screen.FindRiderView.gameObject);

            AltitudeChartController.RouteLength = RouteData.RouteInfo.Length;
            // The pin can be dragged to jump along the route only outside races and the tutorial.
            // The companion-app ChangePosition handler checks the same flag.
            AltitudeChartController.AllowPinDrag = !RaceMode && !TutorialMode;
            AltitudeChartController.SetUpdateResolver(updateResolver);
            
            NearbyRidersController.OnlineRaceMode = OnlineRaceMode;
            NearbyRidersController.SetUpdateResolver(updateResolver);
            
            Screen.UpdatePauseButton(RaceMode, TutorialMode);
            Screen.UpdateLapButton(IsMultiLap);
            Screen.UpdateMainButton(TutorialMode);
            
            if (IsMultiLap)
            {
                var lapRouteLength = RouteData.RouteInfo.Length / OnlineRace.Laps;
                // Laps are counted from 1. With a 30000 route and 3 laps each lap is 10000 long,
                // so a rider at 12500 starts on lap (int)(1.25) + 1 = 2.
                var lapInitial = (int)(Training.MainRider.RouteDistance / lapRouteLength ) + 1;
                Screen.InitCurrentLapView(lapInitial, OnlineRace.Laps);
            }
        }

        /// <summary>
        /// Adds a virtual group ride leader when the group ride carries leader data recorded on
        /// this same route.
        /// </summary>
        private void InitVirtualGroupRideLeader()
        {
            if (GroupRideMode == false)
                return;

            if (GroupRide.VirtualLeaderData == null)
                return;

            // Leader data recorded on a different route is logged and not used.
            if (GroupRide.VirtualLeaderData.RouteId != RouteData.Id)
            {
                log.Warn($"Time series for virtual group ride leader is not suitable for this event. EventId:{EventData.RouteId}");
                return;
            }

            VirtualGroupRider riderData = new VirtualGroupRider(new VirtualGroupRiderSettings(GroupRide, Training.Route));
            // The leader takes colour index 1, wrapped by modulo so that a colour table with one
            // entry still works.
            riderData.SetSkinColor(Colors.SkinColors[1%Colors.SkinColors.Length]);
            riderData.SetUserColor(Colors.RiderColors[1%Colors.RiderColors.Length]);
            Training.AddVirtualRider(riderData);
        }
        
        /// <summary>
        /// Adds one virtual rider for each stored partner activity, but never in event mode.
        /// </summary>
        private void InitVirtualPartners()
        {
            if (EventMode)
                return;

            if (settings.VirtualPartners == null || settings.VirtualPartners.Count <= 0)
                return;

            screenAnalytics.VirtualPartners(settings.VirtualPartners?.Count ?? 0);
            loggingManager.SetUserMetadata("partners", settings.VirtualPartners?.Count.ToString());

            int partnerColorIndex = 0;
            // The colour index moves on only for partners that have an activity, and wraps by
            // modulo. With three skin colours, four partners get colours 0, 1, 2, 0.
            foreach (var kv in settings.VirtualPartners)
            {
                var time = kv.Key;
                var activity = kv.Value;
                if (activity == null)
                    continue;
                VirtualRider riderData = new VirtualRider(new VirtualRiderSettings
                {
                    Sport = SelectedSportProfile,
                    BikeType = BikeType.Road,
                    Weight = activity.UserWeight,
                    Route = Training.Route,
                    PartnerData = time,
                    ActivityData = activity
                });
                riderData.SetSkinColor(Colors.SkinColors[partnerColorIndex%Colors.SkinColors.Length]);
                riderData.SetUserColor(Colors.RiderColors[partnerColorIndex%Colors.RiderColors.Length]);
                Training.AddVirtualRider(riderData);
                partnerColorIndex++;
            }
        }

        /// <summary>
        /// The argument is not read. GetRidersList takes the search text from the find-rider view
        /// itself.
        /// </summary>
        public void SearchRiders(string s)
        {
            Screen.ReloadRidersList(GetRidersList());
        }

        /// <summary>
        /// Rank is 1 plus the number of riders further along the route, optionally counting only
        /// men or only women. The rider's own gender is not checked. It returns 0 when the id is
        /// unknown, and SingleOrDefault throws if two riders share the id.
        /// </summary>
        public int GetRiderRank(int riderId, int userId, GenderFilter genderFilter)
        {
            var rider = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);
            if (rider == null)
                return 0;

            var list = genderFilter == GenderFilter.All
                ? Training.AllRiders
                : Training.AllRiders.Where(r => genderFilter == GenderFilter.Men
                    ? r.Gender == UserGender.Male
                    : r.Gender == UserGender.Female);

            if (OnlineRaceMode)
            {
                // In an online race, finished riders are left out of the distance count and the
                // finish split results are added instead. With 3 finish results and one unfinished
                // rider ahead, the rank is 1 + 1 + 3 = 5.
                return 1 + list.Count(r => !r.IsAtFinish && r.RouteDistance > rider.RouteDistance)
                                                         + (splitsChecker?.FinishSplitResults?.Count ?? 0);
            }

            // Example: with riders at 5000, 4000 and 3000 and this rider at 4000, one rider is
            // ahead, so the rank is 2.
            return 1 + list.Count(r => r.RouteDistance > rider.RouteDistance);
        }

        /// <summary>
        /// Moves the main rider to another rider's route distance. An unknown id does nothing.
        /// </summary>
        public void SkipToRider(int riderId)
        {
            var rider = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);
            if (rider == null)
                return;

            Training.MainRider.RouteDistance = rider.RouteDistance;
        }

        /// <summary>
        /// Splits and results are sorted by distance and each user list by time before the
        /// SplitsChecker gets them. The checker starts at the main rider's current distance, so the
        /// training must already exist.
        /// </summary>
        private void SetSplitResults(IEnumerable<RouteSplitResultData> splitResults)
        {
            var sortedSplits = splits?.OrderBy(s => s.Distance).ToList();
            var sortedResults = splitResults?.OrderBy(r => r.Distance).ToList();
            if (sortedResults != null)
            {
                foreach (var result in sortedResults)
                {
                    result.UserResults = result.UserResults?.OrderBy(r => r.Time).ToList();
                }
            }
            
            splitsChecker = new SplitsChecker(sortedSplits, sortedResults, Training.MainRider.RouteDistance)
            {
                SplitPassed = OnRiderPassSplit
            };
        }

        protected override void UpdateGhostRiders()
        {
            // Ghost riders are not updated while the main rider's pin is being dragged on the
            // altitude chart.
            if (AltitudeChartController.MainRiderDragging) return;

            base.UpdateGhostRiders();
        }

        /// <summary>
        /// Creates the network controller for the ride mode and subscribes to its rider and
        /// connection events. The tutorial never goes online. Missing server info shows a warning
        /// and leaves networkController null, and the per-frame code checks for that.
        /// </summary>
        private void SetMultiplayer(MultiplayerServerInfo serverInfo)
        {
            if (TutorialMode)
                return;

            if (serverInfo == null)
            {
                FlashMessageFactory.Create(I18n.Other.Get("netMultiplayerInitializeFail"), FlashMessageType.Warning, FlashMessageLocation.Bottom, 6).Show();
                return;
            }

            NetworkControllerSetting networkSetting = GetNetworkControllerSettings(serverInfo);
            log.Info($"Multiplayer server info has been set: {networkSetting.MpEndPointUrl}");
            if (OnlineRaceMode)
            {
                // The race controller gets the split array and reports server split results back
                // through SplitDataChanged.
                var networkController = new NetworkControllerRaceRide(training as RaceTraining, splits.ToArray(),
                    networkSetting, messenger);
                networkController.SplitDataChanged += OnlineRaceNetworkController_OnSplitDataChanged;
                this.networkController = networkController;
            }
            else if (GroupRideMode) {
                this.networkController = new NetworkControllerGroupRide(training as GroupRideTraining, eventManager, networkSetting, messenger);
            }
            else
            {
                this.networkController = new NetworkControllerRide(Training, networkSetting, messenger);
            }

            this.networkController.RiderConnected += NetworkController_OnRiderConnected;
            this.networkController.RiderDisconnected += NetworkController_OnRiderDisconnected;
            this.networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;

            // Network monitoring reads the controller's session monitor. FinishTrainings sends it
            // with the session id.
            trainingNetworkMonitoring = new TrainingNetworkMonitoring(analyticEventManager, messenger, this.networkController.MpSessionMonitor);
        }

        /// <summary>
        /// Stores server split results in the checker. When the data is for the finish split and
        /// the main rider has finished, it shows the results dialog with the rider's 1-based
        /// position.
        /// </summary>
        private void OnlineRaceNetworkController_OnSplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
        {
            splitsChecker?.SetSplitResults(splitIndex, splitResults);
            // The last split index is the finish line.
            bool finish = splitIndex == splits.Count - 1;
            if (Training.MainRider.IsAtFinish && finish)
            {
                var result = splitResults.Find(r => r.UserId == userManager.GetUser().Id);
                int order;
                if (result != null)
                {
                    // Position is the rider's index in the list sorted by time, plus 1. Times 100,
                    // 95 and 110 with the user at 100 sort to 95, 100, 110, giving position 2.
                    order = splitResults.OrderBy(r => r.Time).ToList().IndexOf(result) + 1;
                    result.Position = order;
                    Screen.ShowResultsDialog(splitResults, result);
                }
                else
                {
                    // When the server list does not contain the user yet, a result is built from
                    // the local event time and its rank among the server times.
                    double time = (training as RaceTraining).EventTime;
                    order = SplitsHelper.GetSplitRank(time, splitResults, true);
                        
                    result = CreateUserResult(Training.MainRider, time, order);
                    Screen.ShowResultsDialog(splitResults, result);
                }
            }
        }

        /// <summary>
        /// In magnet mode, losing the leader either marks the leader as finished or shows the
        /// leader-disconnected dialog. The net rider is removed in both cases.
        /// </summary>
        private void NetworkController_OnRiderDisconnected(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                if (rider.Status == RiderStatus.Finished)
                {
                    GroupRideTraining.LeaderFinished = true;
                }
                else
                {
                    Screen.ShowGroupRideLeaderDisconnectedDialog();
                }
            }

            Training.RemoveNetRider(rider);
        }

        /// <summary>
        /// A reconnecting leader hides the disconnected dialog. The net rider count is written to
        /// crash-report metadata, which ResetCrashReporterHandler clears.
        /// </summary>
        private void NetworkController_OnRiderConnected(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                Screen.HideGroupRideLeaderDisconnectedDialog();
            }
            Training.AddNetRider(rider);
            loggingManager.SetUserMetadata("net_riders", Training.NetRiders.Count.ToString());
        }

        /// <summary>
        /// Only route riders are registered with the update resolver. Every addition marks the
        /// riders list for a rebuild on the next frame.
        /// </summary>
        private void Training_RiderAdded(IRider rider)
        {
            if (rider is IRouteRider routeRider)
                updateResolver.AddRider(routeRider);

            needsUpdateRidersList = true;
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);

            needsUpdateRidersList = true;
        }

        /// <summary>
        /// A non-event race first runs the local countdown, and UpdateCountDown starts the training
        /// when it reaches zero. Every other ride starts immediately.
        /// </summary>
        protected override void DoStartTraining()
        {
            if (Training.Race && !EventMode)
            {
                InitRaceCountdown();
            }
            else
            {
                StartTrainingInternal();
            }
        }

        /// <summary>
        /// Sets the countdown only once. A second start request does not reset a countdown that is
        /// already running.
        /// </summary>
        private void InitRaceCountdown()
        {
            if (countDown == float.MinValue)
            {
                countDown = CountDownTimeSeconds;
            }
        }

        protected override void UpdateViewMode()
        {
            // In the tutorial the view moves from map to video as soon as the video is prepared,
            // and the base class view-mode logic is skipped.
            if (TutorialMode)
            {
                if (ViewMode == TrainingViewMode.Map && video.Prepared)
                    ViewMode = TrainingViewMode.Video;

                UpdateChangeViewModeAnimation();
            }
            else
            {
                base.UpdateViewMode();
            }
        }
        
        /// <summary>
        /// Starts the main training and, only if training.Start succeeds, wires the finish and save
        /// events, camera following, group-ride completion, the pin-drag action and the current
        /// values view.
        /// </summary>
        private void StartTrainingInternal()
        {
            // An event ride with a multiplayer controller cannot start before network data arrives.
            // UpdateCountDown keeps calling this each frame until DataReceived becomes true.
            if (EventMode && networkController != null && !networkController.DataReceived) return;
            
            if (training.Start())
            {
                AddCareerSession(training);
                 
                loggingManager.SetUserMetadata("training", "YES");
                // Stops any pending auto-start retries, because the training is now running.
                CancelInvoke("TryAutoStartTraining");
                // Both subscriptions are removed in DoFinishTraining.
                Training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;
                Training.SavingActivity += SaveLastPositions;
                playbackHelper?.Resume();

                map.ZoomOutMode = false;
                map.FollowedRider = Training.MainRider;

                if (GroupRideTraining != null)
                {
                    GroupRideTraining.TrainingCompleted += OnTrainingCompleted;
                    
                    // Show error if the leader is not connected
                    if (UseMagnetMode && GroupRideTraining.Leader == null && GroupRideTraining.TotalTime > 5)
                        Screen.ShowGroupRideLeaderDisconnectedDialog();
                    
                    if (Screen.MagnetView is DetailMagnetView view)
                        view.MaxGapSeconds = (float)GroupRideTraining.MaxMagnetTimeGap;
                }


                // Pin-drag handler. The distance is clamped to [0, length - 1]: on a 10000 route,
                // 12000 becomes 9999 and -50 becomes 0. Video position updates pause for 0.5 s,
                // and the part is marked as skipped for analytics.
                AltitudeChartController.MainRiderPositionChangedAction = d =>
                {
                    Training.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData.RouteInfo.Length - 1, d));

                    if (screen is TrainingScreenDesktop trainingScreen)
                        trainingScreen.UpdateNavigation();

                    lastDistanceChanged = DateTime.UtcNow;
                    if (video != null)
                        video.VideoPlayerControl.AllowUpdate = false;

                    screenAnalytics.PinDistanceChange();
                    trainingAnalytics.SetTrainingPartSkipped(true);

                    Training.DistanceChanged = true;
                };
                CurrentValuesViewController.Rider = Training.MainRider;

                if (screen is TrainingScreenDesktop descTrainingScreen)
                    descTrainingScreen.UpdateNavigation();

                // A race-watch controller asks for the finish split results once the event has
                // been running for more than 10.
                if (Training is EventTraining eventTraining && networkController is NetworkControllerRaceWatch networkControllerRaceWatch &&
                    eventTraining.EventTime > 10.0)
                    networkControllerRaceWatch.RequestSplitResults((short)(splits.Count - 1));
            }
        }

        public void ResumeFromSavedPosition()
        {
            // Clamped the same way as a pin drag. The saved position is read from the user
            // settings entry for this route id.
            Training.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData.RouteInfo.Length - 1, 
                userManager.GetSettings().RouteLastPositions[RouteData.Id]));
        }

        /// <summary>
        /// Saves the main rider's distance, capped at the route length, but only once more than 5%
        /// of the route is done. On a 20000 route, 800 (4%) is not saved and 1500 (7.5%) is.
        /// Besides DoFinishTraining, the training's SavingActivity event also calls it.
        /// </summary>
        public void SaveLastPositions()
        {
            double distance = Training.MainRider.RouteDistance;
            if (distance > Training.Route.Length)
            {
                distance = Training.Route.Length;
            }
            if (distance / Training.Route.Length > 0.05f)
            {
                userManager.Save(s => s.RouteLastPositions[RouteData.Id] = distance);
            }
        }

        private void UpdateRouteProgressFinished()
        {
            // Stores the full route length as the last position when the finish line is crossed.
            userManager.Save(s => s.RouteLastPositions[RouteData.Id] = RouteData.RouteInfo.Length);
        }

        /// <summary>
        /// Raised by GroupRideTraining.TrainingCompleted, which StartTrainingInternal subscribes
        /// and DoFinishTraining removes.
        /// </summary>
        private void OnTrainingCompleted(object sender, EventArgs e)
        {
            FinishGroupRide();
        }

        protected override void TryAutoStartTraining()
        {
            // Auto-start is allowed only in free rides. Races and events start through the
            // countdown or the event time.
            if (!JustRide)
                return;

            base.TryAutoStartTraining();
        }
        
        /// <summary>
        /// A running training asks for confirmation first. Otherwise the warm-up, training and
        /// cool-down are finished in order and the screen closes, and each Finish call returns
        /// early when its part is not active.
        /// </summary>
        public void EndRide(bool race)
        {
            if (training.IsRunning)
            {
                Screen.ShowEndTrainingConfirmationDialog(race);
            }
            else
            {
                FinishWarmUp();
                FinishTraining();
                FinishCoolDown();
                Close();
            }
        }
        
        public void SkipTutorial()
        {
            if (!TutorialMode)
                return;

            Screen.ShowSkipTutorialConfirmationDialog();
        }

	    /// <summary>
	    /// Pause and resume are ignored in race mode.
	    /// </summary>
	    public void PauseOrResume()
	    {
            if (RaceMode)
                return;

            if (training.IsPaused)
            {
                ResumeTraining();
            } else if (training.IsRunning)
            {
                PauseTraining();
            }
        }

        /// <summary>
        /// Races cannot be paused. At the finish, a pause offers the next route when that is
        /// enabled in a tutorial or free ride, and otherwise finishes and closes. Anywhere else it
        /// shows the paused dialog.
        /// </summary>
        protected override void DoPauseTraining()
        {
            if (Training.Race)
                return;

            base.DoPauseTraining();

            map.ZoomOutMode = true;

            if (Training.MainRider.IsAtFinish)
            {
                if (userSettings.RideNextEnabled && (TutorialMode || JustRide))
                    Screen.ShowRideNextDialog();
                else
                {
                    FinishTraining();
                    Close();
                }
            }
            else
                Screen.ShowTrainingPausedDialog();
        }

        /// <summary>
        /// Undoes what DoPauseTraining changed on screen: the map leaves zoom-out mode and the
        /// paused dialog is hidden.
        /// </summary>
        protected override void DoResumeTraining()
        {
            map.ZoomOutMode = false;
        
            Screen.HideDialog<TrainingPausedDialog>();
        }

        /// <summary>
        /// Saves the position, pauses AR and video, undoes the online-race bike-weight change, and
        /// removes the handlers added in InitTraining and StartTrainingInternal. In tutorial mode
        /// it also records the tutorial as completed.
        /// </summary>
        protected override void DoFinishTraining()
        {
            SaveLastPositions();
            
            if (arController != null && arController.PassedPanorama)
            {
                analyticEventManager.CreatePanoramaUsedEvent(RouteData.Id, userManager.GetSettings().AllowPanorama, AnalyticPanoramaModeType.Training).SendAsync();
            }


            if (arController != null)
                arController.Pause();

            if (video != null)
                video.VideoPlayer.Pause();
            
            // Restores the selected bike's weight when InitTraining swapped a time-trial bike for
            // a road bike in a drafting online race.
            if ((OnlineRace?.Drafting ?? false) && Training.MainRider.BikeType != SelectedBikeType)
                DeviceEnvironment.GetInstance().BikeWeight = SelectedBikeType.BikeWeight();

            Training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;
            Training.SavingActivity -= SaveLastPositions;
            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;
            CurrentValuesViewController.Rider = null;
            
            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted -= OnTrainingCompleted;
            }

            if (TutorialMode)
            {
                onboardingManger.SaveRideTutorialCompleted();
                // The Braze event carries the ridden distance and the route length.
                // brazeController may be null when no BrazeController is in the scene.
                brazeController?.LogCustomEvent(new TutorialRideFinishedEvent(RouteData.RouteInfo.Id, 
                    Training.MainRider.Distance, RouteData.RouteInfo.Length));
            }
        }

        /// <summary>
        /// Starting a second warm-up does nothing. The warm-up is a separate training named after
        /// the route, saved only if the user setting allows it, and the current values view follows
        /// its rider.
        /// </summary>
        public void StartWarmUp()
        {
            if (warmUp != null)
                return;

            screenAnalytics.WarmUp(true);
            warmUp = trainingManager.CreateWarmUpTraining(SelectedSportProfile, SelectedBikeType,
                "Warm Up - " + RouteData.RouteInfo.Name, TrainingSessionId);
            warmUp.ShouldSaveActivity = userSettings.SaveWarmupAndCooldownActivity;
            warmUp.Start();
            AddCareerSession(warmUp);
            Screen.ShowWarmUpDialog(EventMode);
            CurrentValuesViewController.Rider = warmUp.MainRider;
        }

        /// <summary>
        /// Records the warm-up duration in analytics, clears the field (which stops UpdateWarmup)
        /// and hides the dialog.
        /// </summary>
        public void FinishWarmUp()
        {
            if (warmUp == null) return;

            warmUp.Finish();
            trainingAnalytics.SetWarmupDuration(warmUp.Time);
            warmUp = null;
            
            Screen.HideWarmUpDialog();
            CurrentValuesViewController.Rider = null;
        }

        /// <summary>
        /// Like StartWarmUp, starting a second cool-down does nothing.
        /// UpdateFinishedStatusConfirmed relies on this when it calls this method every frame.
        /// </summary>
        public void StartCoolDown()
        {
            if (coolDown != null) return;

            screenAnalytics.CoolDown(true);
            
            coolDown = trainingManager.CreateCoolDownTraining(SelectedSportProfile, SelectedBikeType,
                "Cool Down - " + RouteData.RouteInfo.Name, TrainingSessionId);
            coolDown.ShouldSaveActivity = userSettings.SaveWarmupAndCooldownActivity;
            coolDown.Start();
            AddCareerSession(coolDown);
            Screen.ShowCooldownDialog();
            CurrentValuesViewController.Rider = coolDown.MainRider;
        }

        public void FinishCoolDown()
        {
            if (coolDown == null) return;
            
            coolDown.Finish();
            trainingAnalytics.SetCooldownDuration(coolDown.Time);
            coolDown = null;
            
            Screen.HideCoolDownDialog();
            CurrentValuesViewController.Rider = null;
        }

        /// <summary>
        /// Closes without the online-race confirmation. Analytics and training clearing run before
        /// the network ends, and the activity is built before the trainings are disposed.
        /// </summary>
        public void ForceClose()
        {
            log.Info("Closing training screen");
            
            base.Close();
            ResetCrashReporterHandler();
            FinishTrainings();
            EndNetworkConnection();

            CreateActivityAndShowDetailScreen();
            
            warmUp?.Dispose();
            Training?.Dispose();
            coolDown?.Dispose();
            
            screenAnalytics.Send();
        }

        public override void Close()
        {
            // An online race whose finish the server has not confirmed shows a confirmation dialog
            // instead of closing.
            if (ShowOnlineRaceConfirmDialog()) return;

            ForceClose();
        }

        private bool ShowOnlineRaceConfirmDialog()
        {
            // True only in an online race, at the finish, with a race controller that has not yet
            // confirmed the finish status.
            bool isNotFinishConfirmed = OnlineRaceMode && Training.MainRider.IsAtFinish &&
                                     networkController is NetworkControllerRaceRide networkControllerRaceRide &&
                                     !networkControllerRaceRide.IsFinishStatusConfirmed;
            if (isNotFinishConfirmed)
                Screen.ShowEndOnlineRaceConfirmationDialog();
            return isNotFinishConfirmed;
        }

        private void ResetCrashReporterHandler()
        {
            // Clears the crash-report metadata set during the ride: the training flag, the partner
            // count and the net rider count.
            loggingManager.SetUserMetadata("training", "NO");
            loggingManager.SetUserMetadata("partners", null);
            loggingManager.SetUserMetadata("net_riders", null);
        }
        
        private void FinishTrainings()
        {
            trainingAnalytics.SetAutoCameraEnabled(userSettings.AutoCameraModeSwitch);
            float trainingTime = Time.time - startTime;
            // The power ratio is the seconds with power divided by the elapsed screen time. For
            // example, 900 of 1200 gives 0.75. Zero elapsed time gives -1.
            trainingAnalytics.SetPowerAvailable(trainingTime > 0 ? powerAvailableTime / trainingTime : -1);
            trainingAnalytics.SetTrainingData(Training, Time.frameCount);
            trainingNetworkMonitoring?.Send(TrainingSessionId);
            EndFrameRateMonitoring(TrainingSessionId);
            trialChallengeManager.FinishChallengeTaskActivity(Training, TrainingSessionId);

            liveSegmentAnalytics.WithTraining(Training)
                .WithCompletedCount(liveSegmentsController?.CompletedSegments?.Count ?? 0)
                .WithStravaStatus(liveSegmentsController?.ConnectionType ?? LiveSegmentConnectionType.None)
                .SendAsync();
            
            // All trainings are cleared only after the analytics above have read the training
            // data.
            trainingManager.ClearAllTrainings();
        }

        /// <summary>
        /// Removes every handler added in SetMultiplayer, ends the client and drops the controller,
        /// so the per-frame network calls stop.
        /// </summary>
        private void EndNetworkConnection()
        {
            if (networkController != null)
            {
                networkController.RiderConnected -= NetworkController_OnRiderConnected;
                networkController.RiderDisconnected -= NetworkController_OnRiderDisconnected;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                if (networkController is NetworkControllerRaceRide networkControllerRaceRide)
                    networkControllerRaceRide.SplitDataChanged -= OnlineRaceNetworkController_OnSplitDataChanged;


                networkController.EndClient();
                networkController = null;
            }

            if (trainingNetworkMonitoring != null)
            {
                trainingNetworkMonitoring = null;
            }
        }

        protected override bool AnimateViewModeChange()
        {
            // View changes are animated only while the training is running.
            return training != null && training.IsRunning;
        }

        protected override void ChangeViewMode(TrainingViewMode mode)
        {
            base.ChangeViewMode(mode);
            // The desktop button shows which view mode is active.
            if (Screen is TrainingScreenDesktop trainingScreen)
                trainingScreen.UpdateChangeViewButton(mode);
        }

        /// <summary>
        /// Builds the activity in the old or new format. It then either sends analytics and stops
        /// (ride next) or shows the detail screen with any group-ride, multi-lap or live-segment
        /// results. When no activity was created, it also ends the SignalR training session state.
        /// </summary>
        protected override void CreateActivityAndShowDetailScreen()
        {
            IActivityData activityData;
            ActivityImportState importState;

            if (!ShouldCreateNewActivityData)
            {
                activityData = CreateActivityOld(out importState);
            }
            else
            {
                activityData = CreateActivityNew(out importState);
            }

            if (skipActivityDetailScreen)
            {
                trainingAnalytics.Send(activityData != null);
                return;
            }
            
            if (activityData != null)
            {
                // A multi-lap result needs a best lap and a finished rider. The average lap is
                // training.Time / laps, so 3600 over 3 laps gives 1200.
                MultiLapResultData multilapResult = null;
                GroupRideResultData groupRideResultData = null;
                // Group-ride results are built only for followers, not for the leader.
                if (training is GroupRideTraining groupRideTraining &&
                    groupRideTraining.GroupRide.LeaderId != groupRideTraining.MainRider.UserId)
                {
                    var power = Training.MainRider.SamplesBuffers[SydenorAttribute.Power].Average;
                    var intensity = 100;
                    if (Training.MainRider.SamplesBuffers.ContainsKey(SydenorAttribute.RealityLevel))
                        intensity = (int)Training.MainRider.SamplesBuffers[SydenorAttribute.RealityLevel].Average;
                    // The reported value is 100 minus the average reality level. When no reality
                    // samples exist, the level defaults to 100 and the value is 0.
                    groupRideResultData = new GroupRideResultData(averagePower: power,100 - intensity);
                }
                else if (IsMultiLap && multiLapBestLap != null && Training.MainRider.IsAtFinish)
                    multilapResult = new MultiLapResultData(multiLapBestLap.MovingTime, training.Time / OnlineRace.Laps);
                
                // Wraps either activity format for the detail view model. Any other type gives
                // null.
                var iActivityData = activityData is ActivityData activity
                    ? (IActivityDataViewModel)new ActivityDataToIActivityDataViewModelAdapter(activity)
                    : activityData is ActivityDataNew activityDataNew
                        ? new ActivityDataNewToIActivityDataViewModelAdapter(activityDataNew)
                        : null;

                // Live segment results are passed only when Strava segments are allowed.
                var liveSegmentsResults = !StravaSegmentsAllowed ? null : new ActivityLiveSegmentResultsData
                {
                    LiveSegments = liveSegmentsController?.CompletedSegments,
                    ConnectionType = StravaConnectionType
                };

                ShowActivityDetailScreen(iActivityData, importState, liveSegmentsResults, multilapResult, groupRideResultData);
                
                trainingAnalytics.Send(true);
            }
            else
            {
                trainingAnalytics.Send(false);
                signalRAppStateProvider?.EndTrainingSessionState();
            }
        }

        /// <summary>
        /// Pushes the activity detail screen and gives its SignalR summary to the companion app. If
        /// SetActivityData throws, it logs the error, ends the SignalR session state and shows an
        /// error flash message.
        /// </summary>
        private void ShowActivityDetailScreen(IActivityDataViewModel activity, ActivityImportState importState,
            ActivityLiveSegmentResultsData liveSegmentsResults, MultiLapResultData multiLapResult = null,
            GroupRideResultData groupRideResult = null)
        {
            ActivityDetailScreenBase activityScreen =
                UIScreen
                    .CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDesktop, ActivityDetailScreenMobile,
                        ActivityDetailScreenDesktop>();
            try
            {
                activityScreen.Controller.SetActivityData(activity, importState, Training.MainRider, training.Time,
                    RoundedSydenorPointsPedalling, RoundedSydenorPointsAchievements, liveSegmentsResults, multiLapResult, groupRideResult);
                    
                signalRAppStateProvider?.SetTrainingSessionSummary(activityScreen.Controller.SignalRActivityData);
                ScreensController.Push(activityScreen);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to show activity detail, SetActivityData failed");
                signalRAppStateProvider?.EndTrainingSessionState();
                FlashMessageFactory.CreateError("Oops, something went wrong, unable to show activity detail.", FlashMessageLocation.Bottom, 6).Show();
            }
        }

        /// <summary>
        /// Returns null when no training exists. Otherwise the training records a lap and screen
        /// analytics counts it.
        /// </summary>
        public Lap CreateLap()
        {
            if (training == null)
                return null;
            var lap = Training.Lap();
            screenAnalytics.Lap();
            return lap;
        }

        /// <summary>
        /// Builds the in-ride menu for the current mode. There is no menu in the tutorial.
        /// </summary>
        public override void ShowMenu()
        {
            if (TutorialMode)
                return;

            MenuScreen screen = UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();

            var controller = screen.Controller;

            // Both the video and map buttons are active only when the route has a video.
            screen.Video.Active = RouteData.RouteInfo.HasVideo;
            controller.VideoAction = () => ViewMode = TrainingViewMode.Video;
            
            screen.Map.Active = RouteData.RouteInfo.HasVideo;
            controller.MapAction = () => ViewMode = TrainingViewMode.Map;

            controller.ARUnavalailable = arController == null;
            
            // Races have no find-rider button. Elsewhere the button is disabled once the rider has
            // finished.
            if (RaceMode)
            {
                screen.RemoveFindRiderButton();
            }
            else
            {
                screen.FindRider.Button.Interactable = !Training.MainRider.IsAtFinish;
                
                controller.FindRiderAction = Screen.ToggleFindRider;
                screen.FindRider.IsOn = Screen.FindRiderView != null && Screen.FindRiderView.Active;
            }

            screen.Statistics.IsOn = Screen.StatisticsView != null && Screen.StatisticsView.Active;
            controller.StatisticsAction = Screen.ToggleStatistics;
            
            
            // Multi-lap races count laps at split crossings, so the manual lap button is removed.
            if (IsMultiLap)
            {
                screen.RemoveLapButton();
            }
            else
            {
                controller.LapAction = () => 
                    { 
                        var lap = CreateLap();
                        Screen.ShowLap(lap);
                    };
            }
            
            controller.EndRideAction = () => EndRide(RaceMode);


            controller.Race = Training.Race;
            ScreensController.Push(screen);
            // The menu buttons are disabled while a confirmation or paused dialog is open, and
            // some also while the training is not running. Running gets its own flag.
            screen.Controller.SetDisabledButtons(Screen.EndRideConfirmationDialogDisplayed || Screen.TrainingPausedDialogDisplayed, training == null || !training.IsRunning, SelectedSportProfile == SportProfile.Running);
        }

        protected override void OnMovingChanged(bool isMoving)
        {
            // In a free ride, starting or stopping moving updates the continue-or-restart dialog.
            if (JustRide)
                Screen.CheckAndUpdateContinueOrRestartDialog(isMoving);
            
            // Auto-resume applies only to the main training: no warm-up or cool-down, paused,
            // moving and allowed by autoResume.
            if (warmUp == null && coolDown == null && training != null && training.IsPaused && isMoving && autoResume)
            {
                ResumeTraining();
            }

            if (isMoving) 
                autoPaused = false;
        }
        
        /// <summary>
        /// Runs once per frame in a fixed order. Time sync, latency, finish confirmation,
        /// countdown, network, lap button, riders list and magnet view come first, then the
        /// training update.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            UpdateOnlineRaceTimeSync();
            CheckNetworkLatency();
            UpdateFinishedStatusConfirmed();
            UpdateCountDown();
            UpdateNetworkController();
            UpdateLapButton();
            UpdateRidersListIfNeeded();
            UpdateMagnetView();
            
            // True means the screen closed because of long inactivity, so the warm-up, cool-down
            // and video updates are skipped for this frame.
            if (UpdateTraining()) return;

            UpdateWarmup();
            UpdateCooldown();
            
            UpdateVideoPlayerControl();
        }

        private void UpdateOnlineRaceTimeSync()
        {
            // Resyncs only while more than 60 s remain before the start and the current sync
            // expires within SyncTimeRefreshTrigger.
            if (EventMode && training.IsPrepared && SecondsToStart > 60 && eventManager.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
                eventManager.StartServerTimeSynchronization();
        }

        /// <summary>
        /// Counts consecutive one-second checks with latency above the limit. Once the count passes
        /// LatencyWarningDisplayInterval it shows a warning and resets. Any check under the limit
        /// also resets the count.
        /// </summary>
        private void CheckNetworkLatency()
        {
            if (networkController == null) return;

            if (DateTime.UtcNow.Ticks - lastLatencyCheckTimestamp < 10000000)
                return;

            lastLatencyCheckTimestamp = DateTime.UtcNow.Ticks;

            if (networkController.ClientLatency > MaxClientLatency)
            {
                latencyOverMaximumCounter++;
                if (latencyOverMaximumCounter > LatencyWarningDisplayInterval)
                {
                    UIFlashMessage flashMessage;
                    
                    // Streaming video gets a sport-specific message. Any sport other than cycling
                    // or running throws.
                    if (video != null && video.VideoSource == VideoSource.Stream )
                    {
                        switch (SelectedSportProfile)
                        {
                            case SportProfile.Cycling:
                                flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarningDownloadVideoCycling"),
                                    FlashMessageLocation.Bottom, 6);
                                break;
                            case SportProfile.Running:
                                flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarningDownloadVideoRunning"),
                                    FlashMessageLocation.Bottom, 6);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarning"), FlashMessageLocation.Bottom, 6);
                    }
                    
                    flashMessage.Show();
                    latencyOverMaximumCounter = 0;
                }
            }
            else
            {
                latencyOverMaximumCounter = 0;
            }
        }

        /// <summary>
        /// Visible riders, furthest along the route first, filtered by a case-insensitive name
        /// match against the find-rider search text when there is one.
        /// </summary>
        public List<RiderWrapper> GetRidersList()
        {
            var enumerable = Training.AllRiders.Where(r => !r.HiddenInRiderListViews)
                .OrderByDescending(r => r.RouteDistance)
                .Select(r => r.ConvertToWrapperClass());

            var searchText = Screen.FindRiderView != null ? Screen.FindRiderView.SearchInputField.Text : null;
            
            if (!string.IsNullOrEmpty(searchText))
            {
                enumerable = enumerable.Where(r => r.NameLong.ToLower().Contains(searchText.ToLower()));
            }
            
            return enumerable.ToList();
        }

        private void UpdateFinishedStatusConfirmed()
        {
            // Once the server confirms an online-race finish and the confirmation dialog is
            // actually hidden, the cool-down starts.
            if (OnlineRaceMode && networkController != null && networkController is NetworkControllerRaceRide controller && controller.IsFinishStatusConfirmed && Screen.HideEndOnlineRaceConfirmationDialog())
            {
                StartCoolDown();
                return;
            }

            if (GroupRideMode && networkController is NetworkControllerGroupRide groupRideController)
            {
                // A group ride starts the cool-down on server confirmation, or when more than 4 s
                // have passed since the finish packet was sent. StartCoolDown does nothing on
                // later frames.
                if (groupRideController.FinishedConfirmed || (groupRideController.FinishPacketTimeStamp != TimeSpan.MinValue && 
                                                             groupRideController.TimeSinceFinishPacketSend(Clock.Now).TotalSeconds > 4))
                {
                    StartCoolDown();
                }
            }
        }

        private void UpdateNetworkController()
        {
            networkController?.Update();
        }

        private void UpdateLapButton()
        {
            if (screen is TrainingScreenDesktop desktopScreen)
            {
                // The desktop lap button works only while the training runs.
                desktopScreen.LapButton.Interactable = training != null && training.IsRunning;
            }
        }

        public void UpdateRidersListIfNeeded()
        {
            if (needsUpdateRidersList)
            {
                Screen.ReloadRidersList(GetRidersList());
                needsUpdateRidersList = false;
            }
        }

        /// <summary>
        /// Companion-app commands go to the same methods as the on-screen controls.
        /// </summary>
        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.Pause:
                    PauseTraining();
                    break;
                case CompAppIncomingActionType.Resume:
                    ResumeTraining();
                    break;
                case CompAppIncomingActionType.CreateLap:
                    var lap = CreateLap();
                    Screen.ShowLap(lap);
                    break;
                case CompAppIncomingActionType.Stop:
                    // Stop during a warm-up ends the ride. When cool-down is enabled it finishes
                    // the training, closes a paused dialog if one is showing and starts the
                    // cool-down. Otherwise it ends the ride.
                    if (warmUp != null)
                    {
                        EndRide(RaceMode);
                    }
                    else if (CoolDownEnabled)
                    {
                        FinishTraining();
                        var screen = this.screen as TrainingScreenBase;
                        if (screen?.TrainingPausedDialogDisplayed == true)
                            screen?.HideDialog<TrainingPausedDialog>();

                        StartCoolDown();
                    }
                    else
                    {
                        EndRide(RaceMode);
                    }
                    break;
                case CompAppIncomingActionType.EndWarmup:
                    // In event mode the warm-up ends from the event start time, so the command is
                    // ignored.
                    if (EventMode) return;

                    FinishWarmUp();
                    StartTraining();
                    break;
                case CompAppIncomingActionType.EndCooldown:
                    // Ends the cool-down and then ends the ride.
                    FinishCoolDown();
                    EndRide(RaceMode);
                    break;
                case CompAppIncomingActionType.SetCameraModeAutoPanorama:
                    arController.SetVideoControlMode(VideoControlMode.AutoPanorama);
                    break;
                case CompAppIncomingActionType.SetCameraModeFrontView:
                    arController.SetVideoControlMode(VideoControlMode.Front);
                    break;
                case CompAppIncomingActionType.SetCameraModeRearView:
                    arController.SetVideoControlMode(VideoControlMode.Rear);
                    break;
                case CompAppIncomingActionType.ToggleGui:
                    ToggleGui();
                    break;
                // These actions are not handled here. ChangePosition comes through the generic
                // message handler.
                case CompAppIncomingActionType.SkipInterval:
                case CompAppIncomingActionType.IncreasePower:
                case CompAppIncomingActionType.DecreasePower:
                case CompAppIncomingActionType.ResetPower:
                case CompAppIncomingActionType.ChangePosition:
                case CompAppIncomingActionType.CloseSummary:
                default:
                    break;
            }
        }

        /// <summary>
        /// Reuses the pin-drag handler so clamping, video pause and analytics match a manual drag.
        /// It runs only when pin dragging is allowed for this ride.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppChangePositionData>>.Handle(
            CompAppActionMessage<CompAppChangePositionData> message)
        {
            if (message.Action != CompAppIncomingActionType.ChangePosition)
                return;

            if (AltitudeChartController != null && AltitudeChartController.AllowPinDrag)
            {
                AltitudeChartController.MainRiderPositionChangedAction(message.Data.Distance);
            }
        }

        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            // Any state other than Connected brings back a canvas that ToggleGui may have hidden.
            if (message.Action != CompAppState.Connected)
            {
                ForceSetGuiVisible();
            }
        }

        /// <summary>
        /// Advances the main training and updates the views that depend on it.
        /// </summary>
        private bool UpdateTraining()
        {
            if (training == null)
                return false;

            if (CheckLongInactivityAndClose()) return true;

            // Reality level and drafting are set before Training.Update so the update uses this
            // frame's values.
            UpdateRealityLevel();
            UpdateDrafting();
            Training.Update();
            // -1 stands for "no leader". The last argument is true only when a live segments
            // controller exists and has live segments disabled.
            updateResolver.Update(Training.MainRider.Id, GroupRideTraining?.Leader?.Id ?? -1,
                liveSegmentsController?.LiveSegmentsEnabled == false);
            CheckAndPerformAutoPause();

            var trainingTime = GetTrainingTime();

            Screen.SetTrainingTime(trainingTime);
            
            // Outside group rides, -1 means no leader to highlight.
            int leaderId = GroupRide != null ? GroupRide.LeaderId : -1;
            AltitudeChartController.UpdateChart(Training.MainRider.Id, leaderId);
            DetailAltitudeChartController.UpdateChart(Training.MainRider);
            NearbyRidersController.UpdateList(Training.MainRider.Id, leaderId);
            // Statistics are recomputed only while that view is displayed.
            if (StatisticsController.StatisticsDisplayed)
                StatisticsController.UpdateStatistics(Training.MainRider);
            
            UpdateSplits(trainingTime);
            
            if(Training != null && Training.MainRider != null && arController != null && arController.AR360Version)
            {
                // Video mode buttons show only in video view on an AR 360 ride.
                Screen.ShowVideoModeButtons = (viewMode == TrainingViewMode.Video);
            }
            else Screen.ShowVideoModeButtons = false;

            return false;
        }
        
        private void OnTutorialMessageShown(int index)
        {
            // Ghost riders join the tutorial when the tutorial reports message index 2.
            if (index == 2 && GhostRidersController != null)
            {
                GhostRidersController.AddTutorialRiders();
            }
        }


        /// <summary>
        /// Long inactivity marks auto-stop in analytics, finishes the training and closes the
        /// screen.
        /// </summary>
        private bool CheckLongInactivityAndClose()
        {
            if (movingChecker.IsLongInactive)
            {
                screenAnalytics.AutoStop(true);
                FinishTraining();
                Close();
                return true;
            }
            return false;
        }

        protected override void CheckAndPerformAutoPause()
        {
            // Races have no auto-pause.
            if (Training.Race)
                return;

            base.CheckAndPerformAutoPause();
        }

        private void UpdateRealityLevel()
        {
            // The user's reality level is applied outside races and in Reality-mode group rides.
            // In other modes the training keeps its own level.
            if (!RaceMode || GroupRide?.Mode == Sydenor.Backend.Event.GroupRideMode.Reality)
            {
                Training.RealityLevel = userManager.GetSettings().RealityLevel;
            }
        }

        /// <summary>
        /// The indicator follows DraftingEnabled each frame. Drafting uses the route slope and the
        /// main rider's speed, and it needs the AR controller.
        /// </summary>
        private void UpdateDrafting()
        {
            Screen.DraftingIndicatorView.Active = DraftingEnabled;
            if (!DraftingEnabled)
                return;
            
            var draftingController = Training.MainRider.DraftingController;
            if (draftingController == null)
                return;
            
            // The exclusion list is rebuilt every frame, so Strava riders never count for
            // drafting.
            draftingController.ExcludedRiderIds.Clear();
            foreach (var rider in Training.StravaRiders.Values)
            {
                draftingController.ExcludedRiderIds.Add(rider.Id);
            }

            if (arController != null)
            {
                var slope = Training.Route.GetSlope(Training.MainRider.RouteDistance);
                var speed = Training.MainRider.Speed;
                draftingController.Update(slope, speed, arController);
            }
            else
            {
                // Without an AR controller the drafting state is reset.
                draftingController.Reset();
            }
            
            if (draftingController.IsDraftingActive)
            {
                // The indicator does not appear while another notification is on screen.
                if (!Screen.IsNotificationVisible)
                {
                    Screen.DraftingIndicatorView.Show(true);
                    Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettings.DraftingDisplayUnit);
                }
            }
            else
            {
                Screen.DraftingIndicatorView.Hide(true);
            }
            
            Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettings.DraftingDisplayUnit);
        }

        /// <summary>
        /// Advances the checker to the rider's distance and shows the current split. The split view
        /// appears when the rider is in a split and either split info is enabled or it is the
        /// finish split. It hides when split info is off and neither holds.
        /// </summary>
        private void UpdateSplits(double trainingTime)
        {
            if (splitsChecker == null) return;
            splitsChecker.Update(Training.MainRider.RouteDistance);
            var index = splitsChecker.CurrentSplitIndex;

            if (index != -1 && (userSettings.ShowSplitInfo || index == splitsChecker.FinishSplitIndex))
            {
                Screen.ShowSplitsView();
                if (SplitsController != null)
                {
                    var split = splitsChecker.GetSplit(index);
                    var results = splitsChecker.GetSplitResults(index);
                    SplitsController.UpdateSplit(split, results, Training.MainRider, trainingTime, false, OnlineRaceMode);
                }
            }
            else if (!userSettings.ShowSplitInfo)
            {
                Screen.HideSplitsView();
            }
        }
        
        private void UpdateMagnetView()
        {
            // Switched on or off every frame, so the view follows magnet mode as it changes.
            Screen.MagnetView.Active = UseMagnetMode;
            if (!UseMagnetMode)
                return;
            
            var mainRider = GroupRideTraining.MainRider;
            var rideReality = GroupRideTraining.RideReality;

            // Intensity is shown as 100 minus the ride's reality level.
            Screen.MagnetView.UpdateMainRider(rideReality.TimeGap, 100 - rideReality.RealityLevel);

            // The leader overlay shows only when there is no leader and the leader has not
            // finished.
            Screen.MagnetView.ShowLeaderDisconnectedOverlay(GroupRideTraining.Leader == null && !GroupRideTraining.LeaderFinished);
            
            if (Screen.MagnetView is DetailMagnetView view)
            {
                // Other riders exclude both the leader and the main rider.
                var otherRiders = GroupRideTraining.GroupRiders.Where(r => r.UserId != GroupRideTraining.GroupRide.LeaderId && r.UserId != GroupRideTraining.MainRider.UserId).ToList();
                view.UpdateOtherRiders(otherRiders, rideReality.TimeGap, mainRider.RouteDistance, GroupRideTraining?.LeaderRouteDistance() ?? 0);
            }
        }
        
        private void UpdateWarmup()
        {
            if (warmUp == null)
                return;

            // Once any countdown value is set, the warm-up ends instead of being updated.
            if (countDown != float.MinValue)
            {
                FinishWarmUp();
                return;
            }

            warmUp.Update();

			var power = warmUp.MainRider.GetCurrentValue(SydenorAttribute.Power);
            var hrValue = warmUp.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
            var trainingTime = warmUp.Time;

            Screen.SetWarmUpData(power, hrValue, trainingTime);
        }
        
        /// <summary>
        /// Updates the cool-down training and its dialog with current power, heart rate and time.
        /// </summary>
        private void UpdateCooldown()
        {
            if (coolDown == null)
                return;

            coolDown.Update();

            var power = coolDown.MainRider.GetCurrentValue(SydenorAttribute.Power);
            var hrValue = coolDown.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);

            Screen.SetCoolDownData(power, hrValue, coolDown.Time);
        }

        private void UpdateVideoPlayerControl()
        {
            // The video position is not updated for 0.5 s after a pin drag.
            if (lastDistanceChanged != DateTime.MinValue)
            {
                //For 0.5 s we're not updating video playback position for performance reasons
                if (DateTime.UtcNow.Subtract(lastDistanceChanged).TotalSeconds > 0.5)
                {
                    if (video != null)
                        video.VideoPlayerControl.AllowUpdate = true;
                    lastDistanceChanged = DateTime.MinValue;
                }
            }

            // The auto-camera counter advances only while an AR 360 ride is in progress, not
            // paused and moving, with automatic camera switching enabled.
            if (arController != null && arController.AR360Version && userSettings.AutoCameraModeSwitch &&
                training != null && training.InProgress && !training.IsPaused && Training.MainRider.Speed > 0)
            {
                arController.UpdateAutoCameraModeSwitchCounter(Time.deltaTime);
            }
        }
        
        protected override void UpdateTelemetry()
        {
            base.UpdateTelemetry();
            // Frames with a power reading add to the power-available time that FinishTrainings
            // reports.
            if (!double.IsNaN(Training.MainRider.GetCurrentValue(SydenorAttribute.Power)))
                powerAvailableTime += Time.deltaTime;
        }

        /// <summary>
        /// Hides the live segment progress view when there is no current segment or live segments
        /// are disabled. Otherwise it shows the view and updates it.
        /// </summary>
        protected override void UpdateLiveSegments()
        {
            base.UpdateLiveSegments();
            
            if (liveSegmentsController == null)
                return;

            if (liveSegmentsController.CurrentSegment == null || 
                !liveSegmentsController.LiveSegmentsEnabled)
            {
                Screen.HideLiveSegmentProgressView(animated: true);
                return;
            }

            // The progress view opens only when no other notification is on screen.
            if ((Screen.LiveSegmentProgressView == null || !Screen.LiveSegmentProgressView.Active) && !Screen.IsNotificationVisible)
            {
                Screen.ShowLiveSegmentProgressView(liveSegmentsController.CurrentSegment.Data.Name, animated: true);
            }

            // Completion is a fraction: 1500 elapsed on a 6000 segment gives 0.25.
            var completion = liveSegmentsController.ElapsedDistance / liveSegmentsController.CurrentSegment.Length; 
            var remaining = liveSegmentsController.RemainingDistance; 
            var time = liveSegmentsController.CurrentSegmentTime;
            
             Screen.UpdateLiveSegmentProgressView((float)completion, remaining, time, unitSystem);
        }

        /// <summary>
        /// Marks the ride as finished rather than cancelled and saves the full route as ridden. A
        /// group ride finishes and cools down, and a race shows its results and cools down. Any
        /// other ride pauses.
        /// </summary>
        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            trainingAnalytics.SetCancelledByUser(false);
            
            UpdateRouteProgressFinished();

            if (GroupRideMode)
            {
                FinishGroupRide();
            }
            else if (Training.Race)
            {
                FinishTraining();
                
                if (splitsChecker != null)
                {
                    var time = GetTrainingTime();
                    // Rank is computed from the local time against the finish results.
                    var position = SplitsHelper.GetSplitRank(time, splitsChecker.FinishSplitResults, OnlineRaceMode);
                    var result = CreateUserResult(Training.MainRider, time, position);
                    
                    Screen.ShowResultsDialog(splitsChecker.FinishSplitResults, result);
                }

                StartCoolDown();
            }
            else
            {
                // The pause at the finish goes through DoPauseTraining, which offers the next
                // route or finishes and closes.
                PauseTraining();

                if (Screen.FindRiderView != null && Screen.FindRiderView.Active) 
                    Screen.FindRiderView.Active = false;
            }
        }

        /// <summary>
        /// Hides the magnet view, finishes the training and starts the cool-down.
        /// </summary>
        private void FinishGroupRide()
        {
            Screen.MagnetView.Active = false;
            FinishTraining();
            StartCoolDown();
        }

        private void UpdateCountDown()
        {
            // Nothing counts down until the training is prepared.
            if (!training.IsPrepared) return;
                
            if (EventMode)
            {
                var timeToStart = (float)SecondsToStart;
                // Within 45 s of the start, the AR controller's idle animations are locked.
                if (arController != null && timeToStart < 45)
                {
                    arController.LockIdleAnimations = true;
                }
                // More than CountDownTimeSeconds before the start, the countdown dialog is shown.
                // After that, countDown follows the seconds to the start and can go negative for a
                // late start.
                if (timeToStart > CountDownTimeSeconds)
                {
                    Screen.UpdateEventStartCountdownDialog(timeToStart);
                }
                else
                {
                    Screen.HideOnlineRaceCountdownDialog();
                    countDown = timeToStart;
                }
            }
            else
            {
                // A local race countdown runs only while it is positive and the screen is on top.
                // The MinValue default also stops here.
                if (countDown <= 0)
                    return;
                if (!screen.IsOnTop)
                    return;
                countDown -= Time.deltaTime;
            }

            // In event mode with a multiplayer controller, the countdown is shown only after it has
            // received data. StartTrainingInternal also refuses to start before that point.
            if ((EventMode && (networkController == null || networkController.DataReceived)) || !EventMode)
                Screen.ShowCountDown(countDown);
            // Starting is tried every frame from here once the countdown reaches zero.
            // StartTrainingInternal can still wait for network data in event mode.
            if (countDown <= 0)
            {
                StartTrainingInternal();
            }

            // The companion app receives the countdown value every frame.
            if (signalRAppStateProvider != null)
                signalRAppStateProvider.SetCountdown(countDown);
        }

        /// <summary>
        /// Flips the screen canvas on or off and reports the new state to the companion app.
        /// </summary>
        private void ToggleGui()
        {
            TrainingScreenBase screenBase = (TrainingScreenBase) screen;
            var canvas = screenBase.GetComponent<Canvas>();
            var canvasVisible = canvas.enabled = !canvas.enabled;
            
            signalRAppStateProvider?.SetGuiState(canvasVisible);
        }
        
        /// <summary>
        /// Always shows the canvas and reports it as visible.
        /// </summary>
        private void ForceSetGuiVisible()
        {
            TrainingScreenBase screenBase = (TrainingScreenBase) screen;
            var canvas = screenBase.GetComponent<Canvas>();
            canvas.enabled = true;
            
            signalRAppStateProvider?.SetGuiState(true);
        }

        /// <summary>
        /// Builds a split result with the rider id, the time in seconds as a TimeSpan and the
        /// position, then passes it through UpdateRiderInfo with the rider.
        /// </summary>
        private static UserSplitResultData CreateUserResult(IRider rider, double time, int position)
        {
            return new UserSplitResultData()
            {
                UserId = rider.UserId, 
                Time = TimeSpan.FromSeconds(time), 
                Position = position
            }.UpdateRiderInfo(rider);
        }

        /// <summary>
        /// Events use the event time, other trainings use their own time, and the result is 0 when
        /// there is no training.
        /// </summary>
        private double GetTrainingTime()
        {
            return training is EventTraining eventTraining ? eventTraining.EventTime : training?.Time ?? 0;
        }
    }
}
