/*
 * Runs the route-based training screen. It switches between a map view and a video view and brings
 * in the multiplayer, AR and app-update flows. Update records the first frame's clock time, may
 * switch to video on its own in the first 10 seconds, and advances any running view-change
 * animation. The ViewMode setter is the single entry to ChangeViewMode, which either animates the
 * map's ZoomToVideoState or jumps straight to 0 or 1. Close returns the map to its zoomed-out
 * state. Network state changes are turned into flash messages or an update dialog, and UpdateApp
 * picks the update path by build platform.
 */
using System;
using Caliburn.Micro;
using MPCommon;
using MPCommon.ClientCommand;
using MPCommon.ServerCommand;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Utils;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Menu;
using Sydenor.UI.Update;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Subclasses decide through AnimateViewModeChange whether view switches are animated. This
    /// class keeps the map and video cameras and the AR panorama flag consistent with the current
    /// ViewMode.
    /// </summary>
    public abstract class BaseRouteTrainingScreenController : BaseTrainingScreenController
    {
        /// <summary>
        /// Time in seconds for a full zoom between 0 (map) and 1 (video). Partial zooms take the
        /// matching share of it.
        /// </summary>
        protected const float ChangeViewModeAnimationDuration = 0.6f;

        protected abstract bool AnimateViewModeChange();

        private AppVersionManager updater;

        protected EventManager eventManager;
        protected NetworkControllerWatch networkController;
        protected RouteMapController map;
        protected TrainingViewMode viewMode;
        /// <summary>
        /// Non-null only while a view switch is animating. CheckPanoramaViewMode does nothing
        /// during that time.
        /// </summary>
        protected FloatAnimation changeViewModeAnimation;
        /// <summary>
        /// Clock time of the first updated frame. The automatic switch to video is measured from
        /// it.
        /// </summary>
        protected TimeSpan viewModeTimestamp;
        /// <summary>
        /// Set only when the mode becomes Video. After that, UpdateViewMode stops forcing video,
        /// and a switch to Map does not set it.
        /// </summary>
        protected bool viewModeChanged;

        /// <summary>
        /// False when there is no event data, so multi-lap setup is skipped for free rides and
        /// group rides without an event.
        /// </summary>
        protected bool IsMultiLap => settings.EventData?.IsMultiLap ?? false;

        public bool EventMode => settings.EventData != null || settings.GroupRide != null;

        public TrainingViewMode ViewMode
        {
            get => viewMode;
            set
            {
                // Setting the same mode again is ignored, so no animation restarts and no cameras
                // are toggled.
                if (value != viewMode)
                {
                    viewMode = value;

                    if (viewMode == TrainingViewMode.Video) viewModeChanged = true;

                    ChangeViewMode(viewMode);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            eventManager = IoC.Get<EventManager>();
            updater = IoC.Get<AppVersionManager>();
        }

        protected override void Start()
        {
            base.Start();

            InitMap();
        }

        public override void Close()
        {
            base.Close();

            // The map is optional, because InitMap may not find one in the scene.
            if (map == null) return;

            map.ZoomOutMode = true;
            // ShowVideo may have disabled the map camera, so it is turned back on before the map
            // is deinitialized.
            map.UnityCamera.enabled = true;
            map.DeInitialize();
        }

        protected override void InitVideo()
        {
            base.InitVideo();

            if (video != null && IsMultiLap)
                video.SetMultiLap(settings.EventData.Laps, settings.Route.RouteInfo.LapLength);
        }

        protected override void InitAR()
        {
            base.InitAR();

            if (arController != null)
            {
                // Race mode is on only for an event that is not a group ride. A group ride sends
                // its leader id, and -1 stands for no leader.
                arController.OnlineRaceMode = settings.EventData != null && settings.GroupRide == null;
                arController.GroupLeaderUserId = settings.GroupRide?.LeaderId ?? -1;

                // Idle animations are locked only outside events.
                if (settings.EventData == null) arController.LockIdleAnimations = true;
                if (IsMultiLap) arController.SetMultiLap(settings.EventData.Laps, settings.Route.RouteInfo.LapLength);
            }
        }

        protected virtual void InitMap()
        {
            // Searches the scene for an existing RouteMapController. If none is found, map stays
            // null and is not initialized.
            map = UnityEngine.Object.FindObjectOfType<RouteMapController>();
            if (map == null) return;

            map.GroupLeaderUserId = settings.GroupRide?.LeaderId ?? -1;
            map.Initialize(updateResolver, screen);
        }

        protected override void Update()
        {
            base.Update();

            // frameCounter is 0 only on the first frame, which fixes the start of the 10-second
            // auto-video window.
            if (frameCounter == 0) viewModeTimestamp = Clock.Now;

            UpdateViewMode();
            CheckPanoramaViewMode();

            if (arController != null)
            {
                ((BaseRouteTrainingScreen) screen).SetActiveVideoControlMode(arController.VideoControlMode);
                ((BaseRouteTrainingScreen) screen).VideoModePanoLoadingInprogress = arController.AutoPanoramaLoadingInProgress;
            }
        }

        private void ShowMap()
        {
            // Enables the map camera and disables the video camera. Panorama is turned off while
            // the map is shown.
            map.UnityCamera.enabled = true;
            if (video != null) video.UnityCamera.enabled = false;
            if (arController != null) arController.AllowPanorama = false;
        }

        private void ShowVideo()
        {
            map.UnityCamera.enabled = false;
            if (video != null) video.UnityCamera.enabled = true;
            // Panorama follows the user's own setting only while video is shown.
            if (arController != null) arController.AllowPanorama = userManager.GetSettings().AllowPanorama;
        }

        protected NetworkControllerSetting GetNetworkControllerSettings(MultiplayerServerInfo serverInfo)
        {
            // MpClientAppId joins the platform and the app version with "//". A non-null debug
            // endpoint replaces the server's connection string.
            return new NetworkControllerSetting
            {
                Trajectory = trajectory,
                RouteId = RouteData.Id,
                Sport = SelectedSportProfile,
                MpClientAppId = PlatformMethods.GetPlatform() + "//" + Application.version,
                MpEndPointUrl = AppConfig.DebugMpEndpoint ?? serverInfo.ConnectionString,
                ConnectionLimitation = serverInfo.ConnectionLimitation,
            };
        }

        protected virtual void UpdateViewMode()
        {
            // Auto-switches to video once it is prepared, but only within 10 seconds of the first
            // frame and only if video has not been selected before.
            if (!viewModeChanged && Clock.SecondsSince(viewModeTimestamp) < 10 && video != null && video.Prepared)
                ViewMode = TrainingViewMode.Video;

            UpdateChangeViewModeAnimation();
        }

        protected void UpdateChangeViewModeAnimation()
        {
            if (changeViewModeAnimation == null) return;
            if (changeViewModeAnimation.IsFinished)
            {
                // On the finishing frame the completion callback runs and the animation is
                // dropped, so the zoom value for that frame is not applied again.
                changeViewModeAnimation.Completed?.Invoke();
                changeViewModeAnimation = null;
                return;
            }

            map.ZoomToVideoState = (float) changeViewModeAnimation.GetValue();
        }

        private void CheckPanoramaViewMode()
        {
            if (arController == null) return;
            if (changeViewModeAnimation != null) return;

            // In video mode, a selected panorama sets the video camera's culling mask to 0, so it
            // renders no layers. Otherwise the camera gets back its layer mask.
            if (ViewMode == TrainingViewMode.Video && video != null)
                if (arController.SelectedPanorama != null)
                    video.UnityCamera.cullingMask = 0;
                else
                    video.UnityCamera.cullingMask = 512;
        }

        protected void NetworkController_ConnectionStateChanged(ClientState state)
        {
            if (UIMpClientStateHelper.ShouldLogStateChange(state)) log.Warn($"Network connection refused reason:{state}");

            switch (state)
            {
                case ClientState.DisconnectedByNetwork:
                    // Measures time since the last recorded network disconnect. Shorter outages
                    // pass silently, and after 30 seconds the error is shown.
                    var disconnectSpan = DateTime.UtcNow.Subtract(networkController.LastNetworkDisconnectTimestamp);

                    if (disconnectSpan.TotalSeconds > 30) ShowMpClientStateMessage(state);
                    return;
                // This guarded case must stay above the plain ServerRefusedOldClient case. In
                // events and group rides an outdated client gets the update dialog, elsewhere only
                // a flash message.
                case ClientState.ServerRefusedOldClient when EventMode:
                    (screen as BaseRouteTrainingScreen).ShowUpdateRequiredDialog();
                    return;
                case ClientState.ServerRefusedOldClient:
                    ShowMpClientStateMessage(state);
                    return;
            }

            // Only states not handled by the switch reach this helper check.
            if (UIMpClientStateHelper.ShouldShowFlashMessage(state)) ShowMpClientStateMessage(state);
        }

        private static void ShowMpClientStateMessage(ClientState state)
        {
            FlashMessageFactory.Create(
                    UIMpClientStateHelper.UIMessageString(state),
                    FlashMessageType.Error,
                    FlashMessageLocation.Bottom,
                    6f)
                .Show();
        }

        public void UpdateApp()
        {
            // The training screen is closed first. On platforms that match none of the branches
            // below, nothing else happens.
            Close();

            // Desktop builds push an UpdateScreen and run the updater. Mobile builds open a store
            // page unless the build is the IsLorvavoApp variant.
            if (BuildConfig.IsOsx || BuildConfig.IsWin)
            {
                var screen = UIRect.Create<UpdateScreen>();
                ScreensController.Push(screen);

                updater.UpdateApp();
            }
            else if (!BuildConfig.IsLorvavoApp)
            {
                if (BuildConfig.IsAndroid)
                {
                    HandleAndroidUpdate(updater.UpdateInfo);
                }
                else if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
                {
                    HandleIOsTvOsUpdate(updater.UpdateInfo);
                }
            }
        }

        private void HandleAndroidUpdate(VersionUpdateInfo updateInfo)
        {
            OpenMarketWithFallback(updateInfo?.Url, "https://store.example/android-app", "Unable to navigate to update page");
        }

        private void HandleIOsTvOsUpdate(VersionUpdateInfo updateInfo)
        {
            OpenMarketWithFallback(updateInfo?.Url, "https://store.example/ios-app", "Unable to navigate to update page");
        }

        /// <summary>
        /// Tries the URL from the update info first, then the fixed fallback page. If both calls
        /// throw, the user gets an error flash message and a warning is logged.
        /// </summary>
        private void OpenMarketWithFallback(string marketUrl, string fallbackUrl, string exceptionMessage)
        {
            try
            {
                Application.OpenURL(marketUrl);
                return;
            }
            catch (Exception exception)
            {
                try
                {
                    Application.OpenURL(fallbackUrl);
                    return;
                }
                catch (Exception e2)
                {
                    FlashMessageFactory.CreateError(exceptionMessage, FlashMessageLocation.Bottom, 6f).Show();
                    log.Warn("Unable to navigate to store nor web");
                }
              
            }
        }

        protected virtual void ChangeViewMode(TrainingViewMode mode)
        {
            // With animation, the map camera is shown for the whole zoom. The video camera comes
            // on only through the callback passed for the Video case.
            if (AnimateViewModeChange())
            {
                ShowMap();
                if (mode == TrainingViewMode.Video)
                {
                    // Duration scales with the distance left. For example, ZoomToVideoState 0.25
                    // gives (1 - 0.25) × 0.6 = 0.45 s to reach video, or 0.25 × 0.6 = 0.15 s back
                    // to the map.
                    var ds = (1f - map.ZoomToVideoState) * ChangeViewModeAnimationDuration;
                    changeViewModeAnimation = new FloatAnimation(map.ZoomToVideoState, 1f, ds, ShowVideo);
                }
                else if (mode == TrainingViewMode.Map)
                {
                    var ds = map.ZoomToVideoState * ChangeViewModeAnimationDuration;
                    changeViewModeAnimation = new FloatAnimation(map.ZoomToVideoState, 0f, ds);
                }
            }
            else
            {
                // Without animation, the cameras switch at once and the zoom jumps to its end
                // value.
                if (mode == TrainingViewMode.Video)
                {
                    ShowVideo();
                    map.ZoomToVideoState = 1f;
                }
                else if (mode == TrainingViewMode.Map)
                {
                    ShowMap();
                    map.ZoomToVideoState = 0f;
                }
            }

            // Leaving video while the AR controller is in AutoPanorama hides the video mode
            // buttons and resets the control mode to Front.
            if (mode == TrainingViewMode.Map && arController != null && arController.VideoControlMode == VideoControlMode.AutoPanorama)
            {
                ((BaseRouteTrainingScreen) screen).ShowVideoModeButtons = false;
                SetVideoControlMode(VideoControlMode.Front);
            }
        }

        public void SetVideoControlMode(VideoControlMode controlMode)
        {
            // Does nothing when no AR controller exists.
            if (arController == null) return;
            
            arController.SetVideoControlMode(controlMode);
        }
    }
}
