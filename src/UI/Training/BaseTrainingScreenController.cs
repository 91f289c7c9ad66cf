/*
 * Runs a training screen in Unity. Awake resolves services from the IoC container. Initialize
 * stores the screen settings, then builds the trajectory, analytics, subcontrollers, video, AR and
 * quality adaptation in an order where each step relies on earlier ones. Update then drives the
 * moving check, the points display, riders, live segments and frame-rate telemetry every frame.
 * Derived classes supply the training object and its controllers through the abstract Init hooks
 * and the Do hooks behind the public start, pause, resume and finish methods. Messages arrive
 * through explicit Caliburn.Micro IHandle implementations and become queued notifications, some
 * delayed by coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.NewActivityDataUpload;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Monitoring;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.AR;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Basic;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.Notifications;
using Sydenor.UI.Training.Notifications.Basic;
using Sydenor.UI.Training.Notifications.LiveSegment;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.Video;
using Sydenor.Utils;
using PeldaRia.AR;
using PeldaRia.Logging;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class BaseTrainingScreenController : BaseScreenController, IHandle<UserSettingsChangedMessage>,
        IHandle<VideoQualityChangedMessage>, IHandle<CareerLevelChangedMessage>, IHandle<CareerAchievementCompletedMessage>,
        IHandle<LiveSegmentFinishedMessage>, IHandle<LiveSegmentReadyMessage>
    {
        /// <summary>
        /// All three are seconds for WaitForSeconds. After a level change the screen waits 3 s,
        /// plays the level-up animation, then waits the animation's length plus 1 s before the
        /// notification; live segment results wait 1 s.
        /// </summary>
        private const float LevelUpNotificationDelay = 1f;
        private const float LiveSegmentsNotificationDelay = 1f;
        private const float LevelUpAnimationDelay = 3f;

        /// <summary>
        /// Starts at -1 so the first Update makes it 0; the count is handed to the frame-rate
        /// monitor on every frame.
        /// </summary>
        protected long frameCounter = -1L;

        /// <summary>
        /// CheckAndPerformAutoPause sets both flags together. In this class only ResumeTraining
        /// clears autoResume, and nothing here clears autoPaused.
        /// </summary>
        protected bool autoPaused;
        protected bool autoResume;

        protected BaseTrainingScreen screen;

        private AppSettingsManager appSettingsManager;
        protected IUserManager userManager;
        protected TrainingManager trainingManager;
        private ActivityManagerNew activityManagerNew;
        private IVideoPlayerUsedEventDataCollector videoPlayerUsedEventDataCollector;
        protected RouteVideoManager routeVideoManager;
        protected CareerManager careerManager;
        protected FeatureManager featureManager;
        private IVideoPlayerFactory playerFactory;

        protected TrainingScreenSettings settings;

        protected ITraining training;

        protected RouteVideo video;
        protected TrainingARController arController;
        protected UserSettingsData userSettings;

        protected Trajectory trajectory;

        protected RidersUpdateResolver updateResolver;
        protected Backend.Training.Riders.Checkers.MovingChecker movingChecker;
        protected TrainingPlaybackHelper playbackHelper;

        protected TrainingScreenAnalytics screenAnalytics;
        protected ITrainingAnalytics trainingAnalytics;
        protected ISignalRAppStateProvider bcp;
        protected LiveSegmentAnalytics liveSegmentAnalytics;
        protected ITrialChallengeManager trialChallengeManager;
        protected IAnalyticEventManager analyticEventManager;

        protected BaseGhostRidersController ghostRidersController;
        protected BaseTestRidersController testRidersController;
        protected LiveSegmentsController liveSegmentsController;
        private TrainingFrameRateMonitoring trainingFrameRateMonitoring;

        /// <summary>
        /// A set, so adding the same career session twice through AddCareerSession counts its
        /// points once in the sums below.
        /// </summary>
        protected readonly HashSet<CareerTrainingSession> trainingCareerSessions = new HashSet<CareerTrainingSession>();

        public abstract void ShowMenu();

        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Route ids whose downloads were paused by Initialize, to be resumed in Close. It stays
        /// null if Close runs before Initialize, which ResumeVideoDownloads tolerates.
        /// </summary>
        private List<int> pausedVideoDownloads;
        protected abstract bool AllowsSydenorPointsUpdate { get; }
        protected abstract void InitScreenAnalytics();
        protected abstract void InitTraining();
        protected abstract void CreateActivityAndShowDetailScreen();
        protected abstract void InitMovingChecker();
        protected abstract void InitGhostRidersController();
        protected abstract void InitTestRidersController();
        protected abstract void InitLiveSegmentsController();
        protected abstract void OnMovingChanged(bool moving);

        /// <summary>
        /// False when settings, the route or its info is still null, so it can be read before
        /// Initialize.
        /// </summary>
        public bool VideoAvailable => RouteData?.RouteInfo?.HasVideo == true;

        public Backend.LiveSegment.Model.LiveSegmentConnectionType StravaConnectionType { get; protected set; }
        /// <summary>
        /// Reads settings without a null check, so it needs Initialize to have run.
        /// </summary>
        public bool StravaSegmentsAllowed => SelectedSportProfile == SportProfile.Cycling && settings.LiveSegments != null;

        protected virtual TimeSpan TryAutoStartDelay => TimeSpan.FromSeconds(1);
        protected virtual TimeSpan TryAutoStartInterval => TimeSpan.FromSeconds(1);

        /// <summary>
        /// The -1 start makes the first UpdateSydenorPoints call push a value to the screen unless
        /// the rounded total is itself -1.
        /// </summary>
        private int lastSydenorPoints = -1;
        public TrainingNotificationViewController NotificationController { get; set; }

        protected ARData ArData => settings?.ArData;
        protected RouteDetailData RouteData => settings?.Route;

        /// <summary>
        /// Each sum covers every session in trainingCareerSessions and yields 0 for an empty set;
        /// the rounded variants below pass these sums through CareerHelper.RoundSydenorPoints.
        /// </summary>
        protected double SydenorPoints => trainingCareerSessions.Count <= 0 ? 0d : trainingCareerSessions.Sum(s => s.SydenorPoints);
        protected double SydenorPointsPedalling => trainingCareerSessions.Count <= 0 ? 0d : trainingCareerSessions.Sum(s => s.PedallingPoints);
        protected double SydenorPointsAchievements => trainingCareerSessions.Count <= 0 ? 0d : trainingCareerSessions.Sum(s => s.AchievementsPoints);

        protected int RoundedSydenorPoints => CareerHelper.RoundSydenorPoints(SydenorPoints);
        protected int RoundedSydenorPointsPedalling => CareerHelper.RoundSydenorPoints(SydenorPointsPedalling);
        protected int RoundedSydenorPointsAchievements => CareerHelper.RoundSydenorPoints(SydenorPointsAchievements);

        /// <summary>
        /// True only when the IoC container returned an ActivityManagerNew in Awake.
        /// </summary>
        protected bool ShouldCreateNewActivityData => activityManagerNew != null;

        /// <summary>
        /// Read from the current user on every access, so formatting follows a unit change without
        /// caching.
        /// </summary>
        private UnitSystem UnitSystem => userManager.GetUser().UnitSystem;

        /// <summary>
        /// Awake must run before Initialize, which uses userManager and routeVideoManager. The
        /// frame-rate monitor is built here because InitVideo writes its downloaded flag.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            screen = GetScreen<BaseTrainingScreen>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            userManager = IoC.Get<IUserManager>();
            trainingManager = IoC.Get<TrainingManager>();
            routeVideoManager = IoC.Get<RouteVideoManager>();
            careerManager = IoC.Get<CareerManager>();
            activityManagerNew = IoC.Get<ActivityManagerNew>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            featureManager = IoC.Get<FeatureManager>();
            playerFactory = IoC.Get<IVideoPlayerFactory>();
            bcp = IoC.Get<ISignalRAppStateProvider>();
            videoPlayerUsedEventDataCollector = new BasicVideoPlayerUsedEventDataCollector(analyticEventManager);
            trialChallengeManager = IoC.Get<ITrialChallengeManager>();
            trainingFrameRateMonitoring = new TrainingFrameRateMonitoring(analyticEventManager, UnityClock.ClockInstance);
        }

        protected override void Start()
        {
            base.Start();
            // The spectator screen returns before the polling is scheduled, so it never
            // auto-starts a training.
            if (this is Spectator.SpectatorScreenController)
            {
                return;
            }

            // Polls by method name after the delay and then at the interval (1 s each by default).
            // TryAutoStartTraining dereferences training and movingChecker, so Initialize must
            // have set them before the first tick.
            InvokeRepeating(nameof(TryAutoStartTraining), (float)TryAutoStartDelay.TotalSeconds, (float)TryAutoStartInterval.TotalSeconds);
        }

        /// <summary>
        /// The order matters: userSettings is read before analytics that use it, and analytics come
        /// before InitVideo, which reports to screenAnalytics. Live segments come before InitAR,
        /// which reads their segments. Video comes before AR, which needs the video, and AR before
        /// quality adaptation, which receives the AR controller.
        /// </summary>
        public virtual void Initialize(TrainingScreenSettings settings)
        {
            this.settings = settings;
            userSettings = userManager.GetSettings();
            trajectory = RouteUtils.TrajectoryForRoute(settings.Route);
            // The resolver is sized by the route length and is later handed to the AR controller.
            updateResolver = new RidersUpdateResolver(settings.Route.RouteInfo.Length);

            // The returned ids are kept so Close can restart exactly those downloads.
            PauseVideoDownloads();

            InitTraining();
            InitAnalytics();
            InitLiveSegmentsController();
            InitMovingChecker();
            InitVideo();
            InitAR();
            InitGhostRidersController();
            InitTestRidersController();
            InitDynamicQualityAdaptation();
        }

        /// <summary>
        /// Tears down in reverse of setup: the video and AR objects are destroyed, paused downloads
        /// resume, then the screen stack is popped to this screen and the screen closed.
        /// </summary>
        public virtual void Close()
        {
            if (video != null)
            {
                Destroy(video.gameObject);
            }

            if (arController != null)
            {
                Destroy(arController.gameObject);
            }

            ResumeVideoDownloads();

            if (ScreensController != null)
            {
                ScreensController.PopTo(screen);
            }
            screen.Close();
        }

        /// <summary>
        /// Does nothing when no notification controller has been set, so callers need no check.
        /// </summary>
        public void AddBasicNotification(string text, string title = null, string url = null, Color? titleColor = null)
        {
            if (NotificationController == null)
            {
                return;
            }
            var data = new BasicNotificationData { Text = text, Title = title, Url = url, TitleColor = titleColor };
            NotificationController.AddNotification(data);
        }

        public void TriggerLiveSegmentFinishedNotifications(LiveSegmentResult segmentResult, bool shouldDelay = false)
        {
            // The property pattern rejects both a missing live segments controller and one whose
            // live segments are disabled.
            if (NotificationController == null || segmentResult == null || liveSegmentsController is not { LiveSegmentsEnabled: true })
            {
                return;
            }

            // The delayed path reads the connection type when the coroutine fires, one second
            // later, not when the call is made; the message handler always takes this path.
            if (shouldDelay)
            {
                StartCoroutine(DelayedNotification());

                IEnumerator DelayedNotification()
                {
                    yield return new WaitForSeconds(LiveSegmentsNotificationDelay);

                    TriggerLiveSegmentTimesNotification(segmentResult, StravaConnectionType);
                    TriggerLiveSegmentOvercomeNotification(segmentResult, StravaConnectionType);
                }
            }
            else
            {
                TriggerLiveSegmentTimesNotification(segmentResult, StravaConnectionType);
                TriggerLiveSegmentOvercomeNotification(segmentResult, StravaConnectionType);
            }
        }

        public void TriggerLiveSegmentReadyNotification(LiveSegmentItem segmentData, bool allowDuplicates = false)
        {
            if (NotificationController == null || segmentData == null)
            {
                return;
            }

            // Ready notifications are suppressed while the connection is unset or in error; every
            // other connection type passes.
            if (StravaConnectionType is LiveSegmentConnectionType.Unset or LiveSegmentConnectionType.Error)
            {
                return;
            }

            // Length and ascent are formatted in the current user's unit system, read through the
            // UnitSystem property.
            var data = new LiveSegmentIntroductionNotificationData
            {
                Name = segmentData.Name,
                Length = Units.FormatDistance(segmentData.Length, UnitSystem),
                Ascent = Units.FormatClimb(segmentData.Ascent, UnitSystem)
            };
            NotificationController.AddNotification(data, allowDuplicates);
        }

        /// <summary>
        /// Runs each frame in a fixed order: moving check first, so auto-pause logic in derived
        /// classes sees fresh state, then points, riders, segments and telemetry.
        /// </summary>
        protected virtual void Update()
        {
            frameCounter++;

            movingChecker?.CheckActivity();

            if (AllowsSydenorPointsUpdate)
            {
                UpdateSydenorPoints();
            }

            UpdateGhostRiders();
            UpdateTestRiders();
            UpdateLiveSegments();
            UpdateTelemetry();
        }

        protected virtual void InitVideo()
        {
            // Without a route video, analytics records no video use and no video object is made,
            // which later also disables AR.
            if (!VideoAvailable)
            {
                screenAnalytics.Video(VideoUseType.none);
                return;
            }

            var videoGameObject = new GameObject("Video") { layer = 9 };

            Backend.Settings.AppSettingsData appSettings = appSettingsManager.Load();

            video = videoGameObject.AddComponent<RouteVideo>();
            video.SetVideoPoints(settings.Route.VideoPoints);

            // A video file stored for the route is played from disk at its stored quality;
            // otherwise the stream URL is picked from the app's quality setting.
            var downloaded = routeVideoManager.ContainsVideoFile(settings.Route.Id);
            var quality = 0;
            trainingFrameRateMonitoring.VideoIsDownloaded = downloaded;
            if (downloaded)
            {
                screenAnalytics.Video(VideoUseType.download);

                RouteVideoInfo videoInfo = routeVideoManager.GetVideoInfo(settings.Route.Id);
                var videoUrl = routeVideoManager.GetVideoFilePath(settings.Route.Id);
                // During Initialize the AR controller does not exist yet, so 0 is passed; InitAR
                // later sets the stream frame count itself.
                video.SetVideoUrl(videoUrl, VideoSource.File, arController != null ? arController.Route.CameraPositions.Length : 0);
                quality = videoInfo.Quality;

                log.Info($"Setup video player videourl: {videoUrl} quality: {videoInfo.Quality}");
            }
            else
            {
                screenAnalytics.Video(VideoUseType.stream);

                quality = appSettings.VideoQuality;
                // A quality of 0 or below falls back to 720, so a setting of 0 streams the 720
                // variant.
                if (quality <= 0)
                {
                    quality = 720;
                }
                // When no variant matches the quality, the null URL is passed on as is.
                var videoInfo = RouteUtils.GetVideoForQuality(settings.Route.RouteInfo, quality)?.Url;
                video.SetVideoUrl(videoInfo, VideoSource.Stream, arController != null ? arController.Route.CameraPositions.Length : 0);

                log.Info($"Setup video player videourl: {videoInfo} quality: {quality}");
            }

            VideoPlayerPreference playerPreferences = userManager.GetSettings().VideoPlayerPreference;
            VideoPlayerType videoPlayerType = playerFactory.ResolvePlayerPreference(playerPreferences);
            // The player-used event is sent for both file and stream playback, with the quality
            // actually chosen above.
            videoPlayerUsedEventDataCollector
                .WithRoutId(settings.Route.Id)
                .WithVideoQuality(quality)
                .WithPlayerPreferences(playerPreferences)
                .WithVideoPlayerType(videoPlayerType)
                .WithDownloadedVideo(downloaded)
                .SendAsync();
        }

        protected virtual void InitAR()
        {
            // AR needs a video object and AR data for the route; without either only the unused-AR
            // analytics is sent.
            if (video == null || settings.ArData == null)
            {
                screenAnalytics.AR(false);
                return;
            }
            // Reported as used before setup, so a failure in the try block still counts as AR use.
            screenAnalytics.AR(true);

            try
            {
                var arGameObject = new GameObject("AR") { layer = 9 };
                arController = arGameObject.AddComponent<TrainingARController>();
                arController.Initialize(video, settings.ArData, trajectory);
                arController.SetUpdateResolver(updateResolver);
                arController.AllowPanorama = userManager.GetSettings().AllowPanorama;
                arController.RiderCameraDistance = userManager.GetSettings().RiderCameraDistance;
                arController.PowerUnit = userManager.GetSettings().PowerUnit;
                arController.SetLiveSegments(liveSegmentsController?.Segments?.ToList());
                // AR starts paused and follows the training once it is started.
                arController.Pause();

                // Corrects the frame count left at 0 by InitVideo now that the AR route's camera
                // positions are known.
                if (video != null) video.VideoPlayer.StreamFrameCount = arController.Route?.CameraPositions.Length ?? 0;
            }
            catch (Exception e)
            {
                // On any setup failure the AR object is destroyed and the error logged, and
                // initialization continues without AR.
                if (arController != null)
                {
                    Destroy(arController.gameObject);
                }

                log.Error(e, "Loading asset file failed: " + e.Message);
            }
        }

        protected virtual void InitTrainingAnalytics()
        {
            // The analytics object receives the Unity frame count at the moment of creation.
            trainingAnalytics = new TrainingAnalytics(analyticEventManager, Time.frameCount);
            trainingAnalytics.SetAutoPauseEnabled(userSettings.RouteAutoPause);

            // set training reenter flag if the user is already running in the event
            if (settings.EventData?.Racers.Exists(x => x.UserId == userManager.GetUser().Id && x.Status == EventRiderStatus.Running) ?? false)
            {
                trainingAnalytics.SetEventReenter();
            }
        }

        /// <summary>
        /// Auto-start requires both a prepared training and a rider detected as moving by
        /// movingChecker.
        /// </summary>
        protected virtual void TryAutoStartTraining()
        {
            if (training.IsPrepared && movingChecker.IsActive)
            {
                StartTraining();
            }
        }

        protected virtual void UpdateTelemetry()
        {
            // Frame-rate checks run only when a video object exists.
            if (video != null)
            {
                trainingFrameRateMonitoring.CheckFrameRate(frameCounter, video);
            }
        }

        /// <summary>
        /// Ignores calls before a training exists or while it is unprepared; the start itself lives
        /// in DoStartTraining, empty in this class.
        /// </summary>
        public void StartTraining()
        {
            if (training == null)
            {
                return;
            }

            if (!training.IsPrepared)
            {
                return;
            }
            DoStartTraining();
        }

        protected virtual void DoStartTraining()
        {
        }

        public void PauseTraining()
        {
            if (training == null)
            {
                return;
            }
            DoPauseTraining();
        }

        /// <summary>
        /// Playback is paused only when the training reports the pause took effect, keeping video
        /// and training state in step.
        /// </summary>
        protected virtual void DoPauseTraining()
        {
            if (!training.Pause())
            {
                return;
            }
            playbackHelper?.Pause();
        }

        public void ResumeTraining()
        {
            if (training == null)
            {
                return;
            }

            // Same rule as pausing; a manual or automatic resume both clear autoResume before the
            // DoResumeTraining hook runs.
            if (!training.Resume())
            {
                return;
            }
            playbackHelper?.Resume();
            autoResume = false;
            DoResumeTraining();
        }

        protected virtual void DoResumeTraining()
        {
        }

        public void FinishTraining()
        {
            if (training == null)
            {
                return;
            }

            // Playback stops only when the training accepts the finish; DoFinishTraining runs
            // afterwards.
            if (!training.Finish())
            {
                return;
            }
            playbackHelper?.Pause();
            DoFinishTraining();
        }

        /// <summary>
        /// Sends the collected frame-rate data tagged with the activity id and the concrete video
        /// player type's name; without a video nothing is sent.
        /// </summary>
        protected void EndFrameRateMonitoring(Guid activityId)
        {
            if (video == null)
            {
                return;
            }

            if (video.VideoPlayer == null || video.VideoPlayerControl == null)
            {
                Log.Error("TrainingFrameRateMonitoring argument IVideoPlayer or VideoPlayerControl exception.");
                return;
            }

            trainingFrameRateMonitoring.Send(activityId, video.VideoPlayer.GetType().Name);
        }

        protected virtual void DoFinishTraining()
        {
        }

        protected virtual void CheckAndPerformAutoPause()
        {
            // Auto-pause applies only to a running training.
            if (!training.IsRunning)
            {
                return;
            }

            // Tutorial mode forces auto-pause even when the user turned route auto-pause off.
            if (!userSettings.RouteAutoPause && !settings.TutorialMode)
            {
                return;
            }

            // Skips when already auto-paused, so analytics records one auto-pause per stop, and
            // while the rider is still moving.
            if (autoPaused || movingChecker.IsActive)
            {
                return;
            }

            screenAnalytics.AutoPause();

            // Both flags are set before pausing so derived code can resume automatically once
            // movement returns.
            autoPaused = true;
            autoResume = true;
            PauseTraining();
        }

        protected virtual void UpdateGhostRiders()
        {
            if (ghostRidersController != null)
            {
                // A trial challenge task's ghost count overrides the user setting; it is
                // reassigned every frame, so a changed setting applies at once.
                ghostRidersController.GhostRidersCount
                    = settings.TrialChallengeTask != null
                        ? settings.TrialChallengeTask.GhostCount
                        : userManager.GetSettings().GhostRiderCount;
                ghostRidersController.Update();
            }
        }

        protected virtual void UpdateTestRiders()
        {
            // Uses the userSettings field, which OnUserSettingsChanged replaces.
            testRidersController?.Update(userSettings);
        }

        protected virtual void UpdateLiveSegments()
        {
            if (liveSegmentsController != null)
            {
                liveSegmentsController.Update();
            }
        }

        private void InitDynamicQualityAdaptation()
        {
            // Added to this screen's game object; the AR controller passed may be null when AR was
            // skipped or failed.
            var dynamicQualityAdaptation = gameObject.AddComponent<DynamicQualityAdaptation>();
            dynamicQualityAdaptation.SetArController(arController);
        }

        protected virtual void OnUserSettingsChanged(UserSettingsChangedMessage message)
        {
            // Stored settings are replaced wholesale; of the AR values only camera distance and
            // power unit are pushed here, while AllowPanorama is applied only in InitAR.
            userSettings = message.Data;

            if (arController != null)
            {
                if (arController.RiderCameraDistance != message.Data.RiderCameraDistance)
                {
                    arController.RiderCameraDistance = message.Data.RiderCameraDistance;
                }

                if (arController.PowerUnit != message.Data.PowerUnit)
                {
                    arController.PowerUnit = message.Data.PowerUnit;
                }
            }
        }

        protected virtual void OnVideoQualityChanged(VideoQualityChangedMessage message)
        {
            // Only streamed video switches quality; a video played from a stored file keeps its
            // quality, and a quality with no URL is ignored.
            if (video != null && video.VideoSource == VideoSource.Stream)
            {
                var videoInfo = RouteUtils.GetVideoForQuality(settings.Route.RouteInfo, message.VideoQuality)?.Url;
                if (videoInfo != null)
                {
                    video.SetVideoUrl(videoInfo, VideoSource.Stream, arController != null ? arController.Route.CameraPositions.Length : 0);
                    log.Info($"Setup video player videourl:{videoInfo} quality:{message.VideoQuality}");
                }
            }
        }

        protected ActivityData CreateActivityOld(out ActivityImportState importState)
        {
            // Set before any early return, so a caller that gets null still receives Importing.
            importState = ActivityImportState.Importing;
            var activityData = training.CreateActivity();
            // Null means no activity or too few samples for the sport's key attribute.
            if (activityData == null || !CheckValidSamplesForSport(activityData.Timeseries))
            {
                return null;
            }
            if (training.ActivityImport != null)
            {
                // The import state is copied only when the training has an import in progress or
                // done.
                importState = training.ActivityImport.State;
            }

            return activityData;
        }

        protected ActivityDataNew CreateActivityNew(out ActivityImportState importState)
        {
            importState = ActivityImportState.Importing;
            // Same as CreateActivityOld, but the new activity's time series is first converted to
            // a dictionary before the sample check.
            var activityData = training.CreateActivityNew();
            if (activityData == null || !CheckValidSamplesForSport(activityData.Timeseries.GetTimeSeriesDictionary()))
            {
                return null;
            }
            if (training.ActivityImport != null)
            {
                importState = training.ActivityImport.State;
            }

            return activityData;
        }

        private void InitAnalytics()
        {
            // Screen analytics come first; InitVideo and InitAR, which run later, report through
            // it.
            InitScreenAnalytics();
            InitTrainingAnalytics();
            InitLiveSegmentAnalytics();
        }

        private void InitLiveSegmentAnalytics()
        {
            liveSegmentAnalytics = new LiveSegmentAnalytics(analyticEventManager);
            // Requires RouteData and its route info to be set, which Initialize guarantees.
            liveSegmentAnalytics.WithSegmentsCount(RouteData.RouteInfo.LiveSegmentsCount);
        }

        private bool CheckValidSamplesForSport(Dictionary<SydenorAttribute, List<double>> timeSeries)
        {
            // Cycling is checked on power samples and running on speed samples; any other sport
            // profile throws.
            switch (SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    return CheckValidSamples(training, timeSeries, SydenorAttribute.Power);
                case SportProfile.Running:
                    return CheckValidSamples(training, timeSeries, SydenorAttribute.Speed);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same sport switch for the buffered time series of the new activity data.
        /// </summary>
        private bool CheckValidSamplesForSport(Dictionary<SydenorAttribute, ActivityValuesBuffer> timeSeries)
        {
            switch (SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    return CheckValidSamples(training, timeSeries, SydenorAttribute.Power);
                case SportProfile.Running:
                    return CheckValidSamples(training, timeSeries, SydenorAttribute.Speed);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static bool CheckValidSamples(ITraining sourceTraining, IReadOnlyDictionary<SydenorAttribute, List<double>> timeSeries, SydenorAttribute attribute)
        {
            // Valid when the attribute exists and has at least MinActivityDuration samples; with a
            // minimum of 60, 59 power samples fail.
            return timeSeries.TryGetValue(attribute, out var samples) && samples.Count >= sourceTraining.MinActivityDuration;
        }

        private static bool CheckValidSamples(ITraining sourceTraining, IReadOnlyDictionary<SydenorAttribute, ActivityValuesBuffer> timeSeries, SydenorAttribute attribute)
        {
            // Same rule as the list overload, counting entries in the buffer.
            return timeSeries.TryGetValue(attribute, out var samples) && samples.Count >= sourceTraining.MinActivityDuration;
        }

        private void PauseVideoDownloads()
        {
            pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
        }

        private void ResumeVideoDownloads()
        {
            // Covers both a Close without Initialize and a case where nothing was paused.
            if (pausedVideoDownloads.IsNullOrEmpty())
            {
                return;
            }

            log.Info("ResumeVideoDownloads: " + string.Join(",", pausedVideoDownloads));
            foreach (var routeId in pausedVideoDownloads)
            {
                // Each resume is started without awaiting, so Close does not wait for the
                // downloads.
                routeVideoManager.ResumeVideoDownloadAsync(routeId);
            }
        }

        private void UpdateSydenorPoints()
        {
            var roundedSydenorPoints = RoundedSydenorPoints;
            // The screen is updated only when the rounded total changes, not every frame.
            if (roundedSydenorPoints != lastSydenorPoints)
            {
                var progress = careerManager.GetCurrentProgress();
                // A progress of -1 is shown as 0, and a missing main level gives a clear colour.
                screen.SetSydenorPoints(roundedSydenorPoints, progress != -1 ? progress : 0, careerManager.GetCurrentMainLevel()?.GetColor() ?? Colors.Clear);
                lastSydenorPoints = roundedSydenorPoints;
            }
        }

        protected void AddCareerSession(ITraining training)
        {
            // Trainings without a career session add nothing.
            if (training.CareerSession != null)
            {
                trainingCareerSessions.Add(training.CareerSession);
            }
        }

        #region Notification Application Messages

        /// <summary>
        /// Caliburn.Micro handlers are implemented explicitly and forward to the virtual methods so
        /// derived classes can override them.
        /// </summary>
        void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
        {
            OnVideoQualityChanged(message);
        }

        void IHandle<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            OnUserSettingsChanged(message);
        }

        void IHandle<CareerLevelChangedMessage>.Handle(CareerLevelChangedMessage message)
        {
            // The coroutine runs on this component, so it stops if the component's object is
            // destroyed before the waits end.
            StartCoroutine(DelayedNotificationAndAnimation());

            IEnumerator DelayedNotificationAndAnimation()
            {
                yield return new WaitForSeconds(LevelUpAnimationDelay);

                screen.PlayLevelUpAnimation(message.LevelChangeInfo.NewLevelIndex, out var animationDuration);

                // With a 2 s animation the notification appears about 3 + 2 + 1 = 6 s after the
                // message.
                yield return new WaitForSeconds(animationDuration + LevelUpNotificationDelay);

                TriggerLevelUpNotification(message.LevelChangeInfo);
            }
        }

        void IHandle<CareerAchievementCompletedMessage>.Handle(CareerAchievementCompletedMessage message)
        {
            // A null message yields a null achievement, which the trigger ignores.
            TriggerAchievementCompletedNotification(message?.Achievement);
        }

        void IHandle<LiveSegmentFinishedMessage>.Handle(LiveSegmentFinishedMessage message)
        {
            // Always delayed by one second here.
            TriggerLiveSegmentFinishedNotifications(message?.FinishedSegmentData, true);
        }

        void IHandle<LiveSegmentReadyMessage>.Handle(LiveSegmentReadyMessage message)
        {
            // Duplicates are not allowed on this path, since the default is used.
            TriggerLiveSegmentReadyNotification(message?.SegmentData);
        }

        private void TriggerLevelUpNotification(CareerLevelChange levelChangedInfo)
        {
            if (levelChangedInfo == null)
            {
                return;
            }

            var level = levelChangedInfo.NewLevel;
            var mainLevel = levelChangedInfo.CurrentMainLevel;
            var levelIndex = levelChangedInfo.NewLevelIndex;
            // An index of -1 means no valid level, so nothing is shown.
            if (level == null || mainLevel == null || levelIndex == -1)
            {
                return;
            }

            // The title uses a one-based index, so index 4 of main level "Gold" shows "Gold 5".
            AddBasicNotification(I18n.Training.Get("levelUpNotificationText"), mainLevel.Title + " " + (levelIndex + 1), level.BadgeData.Url, mainLevel.GetColor());
        }

        private void TriggerAchievementCompletedNotification(CareerAchievementData achievement)
        {
            if (achievement == null)
            {
                return;
            }

            // Notification-only achievements use the congratulations text key instead of the
            // achievement text key.
            AddBasicNotification(I18n.Training.Get(achievement.NotificationOnly ? "congratulations" : "achievementNotificationText"), achievement.Title, achievement.Badge.Url);
        }

        private void TriggerLiveSegmentTimesNotification(LiveSegmentResult segmentResult, LiveSegmentConnectionType connection)
        {
            var diffTime = segmentResult.Time;
            var data = new LiveSegmentFinishedNotificationData
            {
                Name = segmentResult.Name,
                Time = TimeFormatter.Format(diffTime, TimeFormat.Style3),
                Gender = segmentResult.RiderGender,
                Limited = connection != LiveSegmentConnectionType.Premium,
            };

            // Non-premium connections get a limited notification with only name, time and gender.
            if (data.Limited)
            {
                NotificationController.AddNotification(data);
                return;
            }

            // Premium adds the differences from the best and personal-record times, formatted in
            // the same style.
            data.TimeBest = LiveSegmentResultHelper.GetDifferenceTime(diffTime, segmentResult.TimeBest, TimeFormat.Style3, out _);
            data.TimePr = LiveSegmentResultHelper.GetDifferenceTime(diffTime, segmentResult.TimePr, TimeFormat.Style3, out _);
            NotificationController.AddNotification(data);
        }

        private void TriggerLiveSegmentOvercomeNotification(LiveSegmentResult segmentResult, LiveSegmentConnectionType connection)
        {
            // Overcome notices are premium-only and need at least one of the two records beaten.
            if (connection != LiveSegmentConnectionType.Premium)
            {
                return;
            }

            var overcomeBest = segmentResult.OvercomeBest;
            var overcomePr = segmentResult.OvercomePr;

            if (!overcomeBest && !overcomePr)
            {
                return;
            }

            var message = new LiveSegmentFinishedNotificationData
            {
                Gender = segmentResult.RiderGender,
                OvercomeBest = overcomeBest,
                OvercomePr = overcomePr,
            };
            NotificationController.AddNotification(message);
        }

        #endregion

        #region Debug tools

        public void SetStravaConnectionTypeDebug(LiveSegmentConnectionType type)
        {
            // Has effect only in debug builds running in the editor; elsewhere the call does
            // nothing.
            if (BuildConfig.IsDebug && BuildConfig.IsEditor)
            {
                StravaConnectionType = type;
            }
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Forwards destruction to the live segments controller, which is not itself destroyed
            // by Unity.
            liveSegmentsController?.OnDestroy();
        }
    }
}
