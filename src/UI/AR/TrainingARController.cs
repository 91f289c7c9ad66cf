/*
 * Places rider models, rider labels, live-segment ground markers and route objects over a playing
 * route video, and steers camera direction and panorama overlays. Initialize loads the route and
 * its objects, and SetUpdateResolver fills the riders dictionary and keeps it updated through
 * resolver events. Each Update copies rider state into lane objects, then decides which riders get
 * a full model, a label-only placeholder or nothing. It also sets lean and lighting and advances
 * panorama loading. LateUpdate places the labels, while timers refresh label values every 0.5 s
 * and label occlusion every second. The riders, riderObjects, riderNameViews and riderValueViews
 * dictionaries are all keyed by rider id and are cleaned up together when a rider goes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.AR.RiderTitle;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Training;
using Sydenor.UI.Video;
using static Sydenor.Utils.Units;
using PeldaRia.AR;
using PeldaRia.AR.Objects;
using PeldaRia.Configurations;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.Video.SydenorVideoPlayer;
using UnityEngine;

namespace Sydenor.UI.AR {
    /// <summary>
    /// Receives UserSettingsChangedMessage through the event aggregator subscription made in Awake,
    /// so settings changes reach Handle on the UI thread.
    /// </summary>
    public class TrainingARController : ARLaneObjectsController, IHandle<UserSettingsChangedMessage> {
        public const int MinimumVisibleRiderModels = 20;
        public const int MaximumVisibleRiderModels = 100;
        public const int DefaultVisibleModelsLimit = 20;

        /// <summary>
        /// Distance beyond which a rider's value view is hidden; GetValueViewAlpha fades it out as
        /// the distance approaches this value. UpdatePanorama also uses it as the lower
        /// field-of-view bound when no rider model is shown.
        /// </summary>
        public const float MaxValueViewVisibleDistance = 30f;

        /// <summary>
        /// Front view keeps the long interval; the rear and auto-panorama phases of the automatic
        /// cycle use the short one.
        /// </summary>
        public const float AutoCameraModeSwitchLongInterval = 80f;
        public const float AutoCameraModeSwitchShortInterval = 15f;

        public const float StandingPedalingPowerThreshold = 1f;
        public const float LockIdleAnimationsInterval = 45f;

        /// <summary>
        /// Resource paths for the ground markers placed at each live segment's start and end; the
        /// name prefixes plus the segment id form the marker object names.
        /// </summary>
        private const string LiveSegmentStartPrefabPath = "Models/Strava/pref_sls_start";
        private const string LiveSegmentFinishPrefabPath = "Models/Strava/pref_sls_finish";
        private const string LiveSegmentStartNamePrefix = "LiveSegmentStart";
        private const string LiveSegmentFinishNamePrefix = "LiveSegmentFinish";

        /// <summary>
        /// Captured from the UIController in Awake; label scale in UpdateRiderTitles is a multiple
        /// of it.
        /// </summary>
        private Vector3 uiScale;
        private Light uiLight;
        /// <summary>
        /// Lane object, either a model or a placeholder, of the rider followed by RouteVideo; set
        /// when that rider's object is created and cleared by DestroyRider.
        /// </summary>
        private ARLaneObject mainRiderObject;
        private ARManager arManager;
        private IUserManager userManager;
        private IEventAggregator messenger;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private RidersUpdateResolver updateResolver;
        private Light arLight;
        private Light arBackLight;
        /// <summary>
        /// Local pause flag, applied in Update to the renderers of riders that are not NetRider,
        /// and removing the lane margin in UpdateVisibleRiders.
        /// </summary>
        private bool paused;
        private Trajectory trajectory;
        private AssetBundle downloadedPanoramaAsset;
        /// <summary>
        /// Turn animation for the panorama camera, started when the followed rider changes.
        /// </summary>
        private QuaternionAnimation panoRatationAnim;
        private IRouteRider panoLastTarget;
        /// <summary>
        /// Snapshot of the riders shown when a panorama first appears; while it and
        /// panoramaRidersPivotId are set, UpdateVisibleRiders only considers these riders.
        /// </summary>
        private List<IRouteRider> panoramaRiders;
        private int panoramaRidersPivotId;
        /// <summary>
        /// First rider seen at the finish by Update; only assigned while null, and drives the win
        /// animation in online race mode.
        /// </summary>
        private IRouteRider firstRiderInFinish;
        private SportProfile sportProfile;
        /// <summary>
        /// Auto-panorama loading state: loadingAutoPanorama is non-null for the whole load, while
        /// the download task, then the bundle create request, then the asset load request hold the
        /// pending step that UpdatePanorama polls.
        /// </summary>
        private ARPanoramaData loadingAutoPanorama;
        private ARPanorama loadedAutoPanorama;
        private AssetBundle loadedAutoPanoramaAssetBundle;
        private Task<string> loadingAutoPanoramaTask;
        private AssetBundleCreateRequest autoPanoCreateRequest;
        private AssetBundleRequest autoPanoLoadRequest;
        private AssetBundle loadingAutoPanoAssetBundle;
        /// <summary>
        /// Step of the automatic camera cycle; only its value modulo 6 is used.
        /// </summary>
        private int autoCameraSwitchModeCounter;
        private Texture2D seletedPanoramaTexture;

        private Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        private Dictionary<int, UIRect> riderNameViews = new Dictionary<int, UIRect>();
        private Dictionary<int, RiderValueView> riderValueViews = new Dictionary<int, RiderValueView>();
        /// <summary>
        /// Jersey textures cached per jersey id for this controller; loadedModelTexturesRefs counts
        /// how many times ReleaseJerseyTextures must call UnloadModelTextures for each id.
        /// </summary>
        private Dictionary<int, ModelTexturesList> loadedModelTextures = new Dictionary<int, ModelTexturesList>();
        private Dictionary<int, int> loadedModelTexturesRefs = new Dictionary<int, int>();
        /// <summary>
        /// Riders chosen by UpdateVisibleRiders, keyed by rider id and rebuilt on each call.
        /// </summary>
        private readonly Dictionary<int, VisibleRiderItem> visibleRiders = new Dictionary<int, VisibleRiderItem>();
        /// <summary>
        /// Live-segment markers, kept so IsArObjectActive can hide them when live segments are
        /// switched off.
        /// </summary>
        private readonly HashSet<ARObject> liveSegmentsArObjects = new HashSet<ARObject>();
        /// <summary>
        /// Manual and auto panorama lists, each sorted by frame in SetData; the FirstOrDefault
        /// searches in UpdatePanorama depend on that order to find the earliest match.
        /// </summary>
        private List<ARPanoramaData> panoramas = new List<ARPanoramaData>();
        private List<ARPanoramaData> autoPanoramas = new List<ARPanoramaData>();
        private int visibleModelsLimit = DefaultVisibleModelsLimit;
        /// <summary>
        /// Starts at the long interval, so the first automatic switch comes 80 s after counting
        /// begins.
        /// </summary>
        private float autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;

        /// <summary>
        /// Setter clamps into 20..100: 150 becomes 100 and 5 becomes 20.
        /// </summary>
        public int VisibleModelsLimit {
            get => visibleModelsLimit;
            set => visibleModelsLimit = Mathf.Clamp(value, MinimumVisibleRiderModels, MaximumVisibleRiderModels);
        }

        public VideoControlMode VideoControlMode { get; private set; }

        /// <summary>
        /// True while an auto panorama is being downloaded or loaded; cleared on failure or
        /// completion of the load.
        /// </summary>
        public bool AutoPanoramaLoadingInProgress {
            get { return loadingAutoPanorama != null; }
        }

        /// <summary>
        /// Up to ten more riders can get a label than get a full model.
        /// </summary>
        public int VisibleRiderTitlesLimit {
            get { return VisibleModelsLimit + 10; }
        }

        public int VisibleModels { get; private set; }

        public bool OnlineRaceMode { get; set; }

        public RouteVideo RouteVideo { get; private set; }

        public RiderCameraDistance RiderCameraDistance { get; set; }

        public PowerUnit PowerUnit { get; set; }

        public bool AllowPanorama { get; set; }

        public bool LiveSegmentsEnabled { get; private set; }

        public bool RiderLabelsEnabled { get; private set; }

        public bool HasPanorama {
            get => panoramas.Count > 0;
        }

        public int GroupLeaderUserId { get; set; }

        public bool LockIdleAnimations { get; set; }

        public IBuildConfig BuildConfig { get; private set; }

        /// <summary>
        /// Stored on the Route and mirrored to the player control, so both read the same offset;
        /// reads 0 while there is no Route.
        /// </summary>
        public int VideoFrameOffset {
            get => Route == null ? 0 : Route.VideoFrameOffset;
            set {
                if (Route != null) {
                    Route.VideoFrameOffset = value;
                }
                if (RouteVideo != null && RouteVideo.VideoPlayerControl != null) {
                    RouteVideo.VideoPlayerControl.VideoFrameOffset = value;
                }
            }
        }

        /// <summary>
        /// Non-360 videos are always forced to Front. Setting a new mode restarts the long switch
        /// timer, and callers that want another interval overwrite it afterwards. Rear or front is
        /// only requested through IntendedRear, and UpdatePanorama waits until the player's IsRear
        /// matches. AutoPanorama leaves the current direction as it is. The new state is reported
        /// to the SignalR app-state provider when there is one.
        /// </summary>
        public void SetVideoControlMode(VideoControlMode mode) {
            if (mode == VideoControlMode) {
                return;
            }
            if (!AR360Version) {
                mode = VideoControlMode.Front;
            }
            VideoControlMode = mode;
            autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;
            if (mode != VideoControlMode.AutoPanorama) {
                RouteVideo.VideoPlayer.IntendedRear = mode == VideoControlMode.Rear;
            }
            signalRAppStateProvider?.SetVideoControlModeState(VideoControlMode);
        }

        /// <summary>
        /// Counts dTime down and, once the timer goes negative outside AutoPanorama, advances the
        /// cycle. Counter values 1 and 5 give Rear for 15 s, 3 gives AutoPanorama for 15 s, and 0,
        /// 2 and 4 give Front for 80 s. AutoPanorama is left in UpdatePanorama, which also advances
        /// the counter. After the first 80 s the sequence is therefore Rear 15, Front 80,
        /// AutoPanorama (15 s or more), Front 80, Rear 15, Front 80, and then it repeats.
        /// </summary>
        public void UpdateAutoCameraModeSwitchCounter(float dTime) {
            autoCameraSwitchTimeCounter -= dTime;
            if (autoCameraSwitchTimeCounter < 0 && VideoControlMode != VideoControlMode.AutoPanorama) {
                autoCameraSwitchModeCounter++;
                switch (autoCameraSwitchModeCounter % 6) {
                    case 0:
                    case 2:
                    case 4:
                        SetVideoControlMode(VideoControlMode.Front);
                        autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;
                        break;
                    case 1:
                    case 5:
                        SetVideoControlMode(VideoControlMode.Rear);
                        autoCameraSwitchTimeCounter = AutoCameraModeSwitchShortInterval;
                        break;
                    case 3:
                        SetVideoControlMode(VideoControlMode.AutoPanorama);
                        autoCameraSwitchTimeCounter = AutoCameraModeSwitchShortInterval;
                        break;
                }
            }
        }

        /// <summary>
        /// Puts the panorama camera at depth -1 and caches the UI scale and the UI light, which
        /// Start disables and OnDestroy restores. Resolves services from the IoC container and
        /// subscribes to messages so that Handle runs on the UI thread.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            PanoramaCamera.depth = -1;

            var uiController = FindObjectOfType<UIController>();
            uiScale = uiController.transform.localScale;
            uiLight = uiController.GetComponentInChildren<Light>();

            arManager = IoC.Get<ARManager>();
            userManager = IoC.Get<IUserManager>();
            messenger = IoC.Get<IEventAggregator>();
            BuildConfig = IoC.Get<IBuildConfig>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            messenger.SubscribeBeginOnUIThread(this);
        }

        /// <summary>
        /// Must run before the first Update, because it sets RouteVideo and the player and camera
        /// that SetData and the per-frame code use. A SydenorVideoPlayer gets frame offset 2 and a
        /// 360 version gets 4; when both apply the later assignment wins. Missing user settings
        /// leave live segments and rider labels switched on.
        /// </summary>
        public void Initialize(RouteVideo routeVideo, ARData arData, Trajectory trajectory) {
            if (routeVideo == null) {
                throw new ArgumentNullException("routeVideo");
            }
            if (arData == null) {
                throw new ArgumentNullException("arData");
            }
            if (trajectory == null) {
                throw new ArgumentNullException("trajectory");
            }

            RouteVideo = routeVideo;
            this.trajectory = trajectory;
            videoPlayer = RouteVideo.VideoPlayer;
            UnityCamera = RouteVideo.UnityCamera;
            sportProfile = userManager.GetSettings().SelectedSportProfile;

            // SetData reads RouteVideo.VideoPlayerControl and gives videoPlayer to each created
            // object, so it must follow the assignments above.
            SetData(arData);

            if (videoPlayer is SydenorVideoPlayer) {
                VideoFrameOffset = 2;
            }

            if (AR360Version) {
                VideoFrameOffset = 4;
            }

            // Pushes the route's offset to the player control even when neither branch above
            // changed it.
            RouteVideo.VideoPlayerControl.VideoFrameOffset = Route.VideoFrameOffset;
            OvertakingThreshold = (float)userManager.GetSettings().GetOvertakingDistance(sportProfile);
            LiveSegmentsEnabled = userManager?.GetSettings()?.LiveSegmentsEnabled ?? true;
            RiderLabelsEnabled = userManager?.GetSettings()?.AreRiderLabelsEnabled() ?? true;
        }

        /// <summary>
        /// Creates two directional lights as children of this object. The main light points
        /// straight down, and UpdateBackLight later sets its rotation and shadow strength from the
        /// route every frame. The back light is shadowless at half intensity and follows the active
        /// camera.
        /// </summary>
        protected override void Start() {
            base.Start();

            GameObject arLightGameObject = new GameObject("ARLight");
            arLightGameObject.layer = gameObject.layer;
            arLightGameObject.transform.SetParent(transform);
            arLight = arLightGameObject.AddComponent<Light>();
            arLight.type = LightType.Directional;
            arLight.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

            // iOS and tvOS builds get hard shadows at half strength, and other builds soft shadows
            // at full strength; UpdateBackLight then overwrites shadowStrength each frame.
            if (BuildConfig.IsIOs || BuildConfig.IsTvOs) {
                arLight.shadows = LightShadows.Hard;
                arLight.shadowStrength = 0.5f;
            } else {
                arLight.shadows = LightShadows.Soft;
                arLight.shadowStrength = 1f;
            }

            // 512 is the bit for layer 9, the layer given to rider models, placeholders and title
            // objects in this file, so this light only reaches objects on that layer.
            arLight.cullingMask = 512;

            GameObject arBackLightGameObject = new GameObject("ARBackLight");
            arBackLightGameObject.layer = gameObject.layer;
            arBackLightGameObject.transform.SetParent(transform);
            arBackLight = arBackLightGameObject.AddComponent<Light>();
            arBackLight.type = LightType.Directional;
            arBackLight.transform.rotation = Quaternion.Euler(0, 0f, 0f);
            arBackLight.shadows = LightShadows.None;
            arBackLight.intensity = 0.5f;
            arBackLight.cullingMask = 512;

            // The UI light stays off while this controller exists; OnDestroy turns it back on.
            if (uiLight != null) {
                uiLight.enabled = false;
            }

            // InvokeRepeating calls the methods by name: label values refresh every 0.5 s and
            // label occlusion every second, so renaming those methods stops the timers.
            InvokeRepeating("UpdateRiderTitlesValues", 0f, 0.5f);
            InvokeRepeating("UpdateRiderTitlesVisibility", 0f, 1f);
        }

        /// <summary>
        /// Undoes Awake, Start and SetUpdateResolver: unsubscribes from messages, releases custom
        /// models and jersey textures, unloads a manual panorama bundle and detaches the resolver
        /// handlers. Expects SetUpdateResolver to have set updateResolver.
        /// </summary>
        private void OnDestroy() {
            messenger.Unsubscribe(this);
            ReleaseCustomModels();
            ReleaseJerseyTextures();
            if (downloadedPanoramaAsset != null) {
                downloadedPanoramaAsset.Unload(true);
            }
            updateResolver.RiderAdded -= UpdateResolver_RiderAdded;
            updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
            if (uiLight != null) {
                uiLight.enabled = true;
            }
        }

        /// <summary>
        /// Subscribes to rider additions and removals, then adds the riders the resolver already
        /// holds. AddRider ignores ids already present, so a rider that arrives both ways is only
        /// added once.
        /// </summary>
        public void SetUpdateResolver(RidersUpdateResolver updateResolver) {
            this.updateResolver = updateResolver;
            updateResolver.RiderAdded += UpdateResolver_RiderAdded;
            updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;

            foreach (var rider in updateResolver.SortedRiders) {
                AddRider(rider);
            }
        }

        /// <summary>
        /// Places a start marker and a finish marker for each live segment, at the segment's start
        /// and end distances; a null list adds nothing. The markers join liveSegmentsArObjects so
        /// they can be hidden when live segments are disabled.
        /// </summary>
        public void SetLiveSegments(List<TrainingLiveSegment> liveSegments) {
            if (liveSegments == null) {
                return;
            }

            foreach (var liveSegment in liveSegments) {
                // Create start Arobject
                var startObject = CreateLiveSegmentGroundLabel(
                    LiveSegmentStartPrefabPath,
                    (float)liveSegment.StartDistance,
                    $"{LiveSegmentStartNamePrefix}_{liveSegment.Data.SegmentId}");
                liveSegmentsArObjects.Add(startObject);

                // Create end Arobject
                var endObject = CreateLiveSegmentGroundLabel(
                    LiveSegmentFinishPrefabPath,
                    (float)liveSegment.EndDistance,
                    $"{LiveSegmentFinishNamePrefix}_{liveSegment.Data.SegmentId}");
                liveSegmentsArObjects.Add(endObject);
            }
        }

        /// <summary>
        /// Builds the ARRoute, ties it to the player control's sync source, creates the route
        /// objects and collects both panorama lists. Objects farther than the distance of the last
        /// video frame are skipped. For example, with a last frame at distance 12000 an object at
        /// 12050 is never created.
        /// </summary>
        private void SetData(ARData arData) {
            if (arData == null) {
                throw new ArgumentNullException("arData");
            }
            ARRoute arRoute = new ARRoute(arData.Route);
            SetArRoute(arRoute, RouteVideo.VideoPlayerControl.VideoSyncSource);
            // videoSync is read right after SetArRoute; the last frame's distance bounds which
            // objects are created.
            float lastFrameDistance = videoSync.GetDistanceForVideoFrame(videoSync.LastVideoFrame);

            if (arData.Objects != null) {
                foreach (var objectData in arData.Objects) {
                    if (objectData.Distance > lastFrameDistance) {
                        continue; //Skip all objects behind video player bounds.
                    }

                    ARObject arObject = CreateARObject((ARObjectType)objectData.ObjectTypeId,
                        objectData.Distance, objectData.PositionOffset.ToUnityVector(), objectData.RotationOffset.ToUnityVector(), objectData.Scale.ToUnityVector(), objectData.ManualVisibility, objectData.CustomUrl);

                    // CreateARObject can return null, and such entries are skipped.
                    if (arObject == null) {
                        continue;
                    }

                    arObject.VideoPlayer = videoPlayer;
                    // Time keyframes are sorted by frame; when the data has no time entries the
                    // array stays null.
                    arObject.TimeTransforms = objectData.TimeData?.Select(
                        x => new ARObjectTimeTransform
                        {
                            Distance = x.Distance,
                            Frame = x.Frame,
                            PositionOffset = x.PositionOffset.ToUnityVector(),
                            RotationOffset = x.RotationOffset.ToUnityVector(),
                            Scale = x.Scale.ToUnityVector()
                        }).OrderBy(x => x.Frame).ToArray();

                    // On Android, objects whose name contains chunk_segment stop receiving
                    // shadows.
                    if (Application.platform == RuntimePlatform.Android && arObject.name.Contains("chunk_segment")) {
                        var meshRenderer = arObject.GetComponent<MeshRenderer>();
                        if (meshRenderer != null) {
                            meshRenderer.receiveShadows = false;
                        }
                    }
                }
            }
            if (arData.Panoramas != null) {
                panoramas.AddRange(arData.Panoramas.OrderBy(x => x.frame));
            }
            if (arData.Panoramas20 != null) {
                autoPanoramas.AddRange(arData.Panoramas20.OrderBy(x => x.frame));
            }
        }

        /// <summary>
        /// Left empty: the camera here is taken from RouteVideo in Initialize.
        /// </summary>
        protected override void SetupCamera() {
        }

        /// <summary>
        /// Destroys every AR object and rider label and empties the rider and live-segment
        /// collections. arObjects is copied with ToArray because the loop removes from it.
        /// Afterwards the controller holds no riders until AddRider runs again through
        /// SetUpdateResolver or a RiderAdded event.
        /// </summary>
        public void ClearARContent() {
            log.Info("Clear AR content");

            foreach (var arObject in arObjects.ToArray()) {
                arObjects.Remove(arObject);
                Destroy(arObject.gameObject);
            }

            foreach (var riderId in riders.Keys) {
                DestroyRider(riderId);
                DestroyRiderTitle(riderId);
            }

            riders.Clear();
            riderObjects.Clear();
            riderNameViews.Clear();
            riderValueViews.Clear();
            liveSegmentsArObjects.Clear();
        }

        /// <summary>
        /// Affects only riders that are not NetRider, since network riders follow their own
        /// reported status in Update. Pausing also removes the lane margin in UpdateVisibleRiders.
        /// </summary>
        public void Pause() {
            paused = true;
        }

        public void Resume() {
            paused = false;
        }

        /// <summary>
        /// Resets collision detection and speed on every lane object, models and placeholders
        /// alike, for a fresh run; rider data itself is not touched here.
        /// </summary>
        public void RideAgain() {
            foreach (var arObject in arObjects) {
                var laneObject = arObject as ARLaneObject;
                if (laneObject != null) {
                    laneObject.ResetCollisionDetectionParameters();
                    laneObject.Speed = 0;
                }
            }
        }

        /// <summary>
        /// Only a RiderRenderer model of the followed rider plays the finish kick; a placeholder or
        /// a runner model does nothing.
        /// </summary>
        public void TriggerLiveSegmentCelebration(bool competitorBeaten) {
            var riderRenderer = mainRiderObject as RiderRenderer;
            if (riderRenderer == null) {
                return;
            }

            // Play finish kick
            riderRenderer.TriggerLiveSegmentFinishAnimation(competitorBeaten);
        }

        /// <summary>
        /// First copies each rider's state into its lane object: pause state, finish flag, lap and
        /// route distance, start position (set to the rider id) and speed, with NaN speed read as
        /// 0. Cycling models also get weight, power, cadence, slope, idle lock and win animation.
        /// The camera distance and playback speed are set before base.Update; visibility, lean,
        /// lights and panorama are updated after it. Pressing C steps through the camera modes.
        /// </summary>
        protected override void Update() {

            foreach (var riderId in riders.Keys) {
                var rider = riders[riderId];
                // Latches the first rider seen at the finish; that rider keeps the role on later
                // frames.
                if (rider.IsAtFinish && firstRiderInFinish == null) {
                    firstRiderInFinish = rider;
                }

                ARLaneObject riderObject;
                if (riderObjects.TryGetValue(riderId, out riderObject)) {
                    var baseRenderer = riderObject as BaseRenderer;
                    if (baseRenderer != null) {
                        // Network riders pause by their own reported status, and other riders
                        // follow this controller's Pause and Resume flag.
                        var netRider = rider as NetRider;
                        if (netRider != null) {
                            baseRenderer.Paused = netRider.Status == MPCommon.Messages.RiderStatus.Paused;
                        } else {
                            baseRenderer.Paused = paused;
                        }
                    }
                    riderObject.IsAtFinish = rider.IsAtFinish;
                    riderObject.Distance = (float)rider.LapDistance;
                    riderObject.RouteDistance = (float)rider.RouteDistance;
                    riderObject.StartPosition = riderId;
                    var speed = rider.GetCurrentValue(SydenorAttribute.Speed);
                    if (double.IsNaN(speed)) {
                        speed = 0;
                    }
                    riderObject.Speed = (float)speed;

                    var riderRenderer = baseRenderer as RiderRenderer;
                    if (riderRenderer != null) {
                        var power = rider.GetCurrentValue(SydenorAttribute.Power);
                        if (double.IsNaN(power)) {
                            power = 0;
                        }
                        // A missing (NaN) cadence shows 80 while there is power and 0 otherwise. A
                        // real cadence is kept, with a floor of 40, only when both cadence and
                        // power are positive. For example, cadence 30 at power 150 becomes 40, and
                        // cadence 90 at power 0 becomes 0.
                        var cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
                        if (double.IsNaN(cadence)) {
                            cadence = power <= 0 ? 0 : 80;
                        } else if (cadence > 0 && power > 0) {
                            cadence = Math.Max(40, cadence);
                        } else {
                            cadence = 0;
                        }

                        riderRenderer.WinAnimation = rider == firstRiderInFinish && OnlineRaceMode;
                        riderRenderer.Weight = (float)rider.Weight;
                        riderRenderer.Power = (float)power;
                        riderRenderer.Cadence = (float)cadence;
                        riderRenderer.Slope = (float)trajectory.GetSlope(rider.RouteDistance);
                        riderRenderer.LockIdleAnimations = LockIdleAnimations;

                        // With shadows disabled in the quality settings, each model gets a child
                        // BikerBasicShadow instance; it is destroyed again once shadows are on.
                        if (QualitySettings.shadows == ShadowQuality.Disable) {
                            if (riderRenderer.BasicShadowRenderer == null) {
                                riderRenderer.BasicShadowRenderer = Instantiate(BikerBasicShadow, riderRenderer.transform);
                            }
                        } else if (riderRenderer.BasicShadowRenderer != null) {
                            Destroy(riderRenderer.BasicShadowRenderer);
                        }
                    }
                }
            }

            // -1 when no rider is followed.
            FollowedRiderId = RouteVideo?.Rider?.Id ?? -1;
            UpdateCameraFollowDistance();

            // Route and playback speed go to the player control before base.Update, and the
            // control's FrameIndexDistanceCorrection is handed to the base controller for this
            // frame.
            RouteVideo.VideoPlayerControl.Route = Route;
            RouteVideo.VideoPlayerControl.UpdateVideoPlaybackSpeed();
            FrameIndexDistanceCorrection = RouteVideo.VideoPlayerControl.FrameIndexDistanceCorrection;

            base.Update();

            UpdateRidersVisibility();
            UpdateRidersLean();
            UpdateBackLight();
            UpdatePanorama();


            if (Input.GetKeyDown(KeyCode.C))
                ToggleVideoMode();
        }

        /// <summary>
        /// Moves to the enum value after the current one. After the last value FirstOrDefault
        /// yields the enum's default, which wraps the cycle. SetVideoControlMode still applies the
        /// 360 restriction.
        /// </summary>
        private void ToggleVideoMode() {
            SetVideoControlMode(Enum.GetValues(typeof(VideoControlMode))
                .Cast<VideoControlMode>()
                .SkipWhile(a => a != VideoControlMode)
                .Skip(1)
                .FirstOrDefault());
        }

        /// <summary>
        /// Labels are placed in LateUpdate, after all Update calls of the frame have moved rider
        /// objects.
        /// </summary>
        protected void LateUpdate() {
            UpdateRiderTitles();
        }

        /// <summary>
        /// Adds three rules to the base result. Live-segment markers are hidden while live segments
        /// are off. The followed rider's object is always shown while a panorama is up. At
        /// first-person follow distance on a non-360 video, that object is only shown when
        /// CameraDistanceError exceeds 5.
        /// </summary>
        protected override bool IsArObjectActive(ARObject arObject) {
            bool isActive = base.IsArObjectActive(arObject);
            if (!LiveSegmentsEnabled && liveSegmentsArObjects.Contains(arObject)) {
                return false;
            }

            if (arObject != mainRiderObject) {
                return isActive;
            }

            if (SelectedPanorama != null) {
                return true;
            }

            if (RouteVideo.VideoPlayerControl.CameraFollowDistance <= 0 && !AR360Version) {
                return isActive && RouteVideo.VideoPlayerControl.CameraDistanceError > 5f;
            }
            return isActive;
        }

        /// <summary>
        /// Also re-enables the video renderer, unloads the manual panorama bundle with its assets,
        /// and clears the cached texture so the next manual panorama loads afresh.
        /// </summary>
        public override void HidePanorama() {
            base.HidePanorama();

            if (videoPlayer != null)
                videoPlayer.VideoRenderer.enabled = true;

            if (downloadedPanoramaAsset != null) {
                downloadedPanoramaAsset.Unload(true);
                downloadedPanoramaAsset = null;
            }
            seletedPanoramaTexture = null;
        }

        // Switch panorama mode between normal and 360 panoramas
        private void UpdatePanorama() {
            // AutoPanorama mode runs a staged loader that advances at most one stage per frame. It
            // picks the next panorama and starts its download, opens the downloaded file as an
            // asset bundle, requests all assets, then swaps in the texture. A failed stage logs
            // and clears loadingAutoPanorama, so a new pick happens on the next frame.
            if (VideoControlMode == VideoControlMode.AutoPanorama) {
                if (loadingAutoPanorama == null) {
                    // The followed rider's lap distance sets the current frame, unless the player
                    // holds a fixed frame.
                    float frame = videoSync.GetVideoFrameAtDistance((float)riders[FollowedRiderId].LapDistance);
                    // Checking if camera mode fixed 
                    if (RouteVideo.VideoPlayerControl.IsTimeFixed) {
                        frame = RouteVideo.VideoPlayerControl.FixedVideoFrame;
                    }

                    double distance     = Route.GetDistanceForFrame(frame);
                    double panoDistance =
                        loadedAutoPanorama != null ? Route.GetDistanceForFrame(loadedAutoPanorama.Frame) : 0;

                    const int panoramaPreloadTime =
                        5; //seconds of riding ahead at which the next panorama is downloaded and preloaded

                    // A new auto panorama is needed when none is loaded, when the loaded one lies
                    // more than five seconds of riding behind, or when it lies more than 200
                    // ahead. For example, at speed 10 and distance 1000, a panorama between 950
                    // and 1200 is kept.
                    if (loadedAutoPanorama == null
                        || (panoDistance < distance - RouteVideo.Speed * panoramaPreloadTime)
                        || (panoDistance > distance + 200)) {
                        // If the auto-mode timer has run out when a new panorama would be needed,
                        // the mode ends instead: the cycle counter advances and Front is set for
                        // the long interval.
                        if (autoCameraSwitchTimeCounter < 0) {
                            autoCameraSwitchModeCounter++;
                            SetVideoControlMode(VideoControlMode.Front);
                            autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;
                            return;
                        }
                        // Target frame is five seconds of riding ahead, for example distance + 50
                        // at speed 10; with a fixed frame it is 10 behind instead.
                        var frmGap = Route.GetFrameAtDistance(distance + RouteVideo.Speed * panoramaPreloadTime);
                        if (RouteVideo.VideoPlayerControl.IsTimeFixed) {
                            frmGap = Route.GetFrameAtDistance(distance - 10);
                        }

                        // Takes the earliest panorama past the target frame. It falls back to one
                        // past the current frame, then to one past 50 frames back. This relies on
                        // autoPanoramas being sorted by frame.
                        loadingAutoPanorama = autoPanoramas.FirstOrDefault(x => x.frame > frmGap) ??
                                              autoPanoramas.FirstOrDefault(x => x.frame > frame) ??
                                              autoPanoramas.FirstOrDefault(x => x.frame > frame - 50);

                        // Picking the panorama already shown cancels the load.
                        if (loadedAutoPanorama != null && loadingAutoPanorama != null &&
                            loadedAutoPanorama.Frame == loadingAutoPanorama.frame) {
                            loadingAutoPanorama = null;
                        }

                        if (loadingAutoPanorama != null) {
                            // The download yields a local file path, and an empty path counts as a
                            // failure in the next stage.
                            loadingAutoPanoramaTask = arManager.GetOmniModePanoramaTextureFileAsync(loadingAutoPanorama,
                                CancellationToken.None);
                        }
                    }
                } else if (loadingAutoPanoramaTask != null) {
                    // A faulted task or an empty path aborts this load; clearing
                    // loadingAutoPanorama lets a new pick happen on the next frame.
                    if (loadingAutoPanoramaTask.IsFaulted || (loadingAutoPanoramaTask.IsCompleted && string.IsNullOrEmpty(loadingAutoPanoramaTask.Result))) {
                        log.Warn($"downloading auto panorama asset bundle has failed url:{loadingAutoPanorama.url}");
                        loadingAutoPanoramaTask = null;
                        loadingAutoPanorama = null;
                    }
                    else if (loadingAutoPanoramaTask.IsCompleted) {
                        try {
                            // LoadFromFileAsync only starts the bundle load, and its request is
                            // polled on later frames.
                            autoPanoCreateRequest = AssetBundle.LoadFromFileAsync(loadingAutoPanoramaTask.Result);
                            loadingAutoPanoramaTask = null;
                        }
                        catch (Exception ex) {
                            log.Error(ex,"error creating auto panorama asset bundle loading request");
                            loadingAutoPanoramaTask = null;
                            loadingAutoPanorama = null;
                        }
                    }
                }
                else if (autoPanoCreateRequest != null) {
                    if (autoPanoCreateRequest.isDone) {
                        try {
                            loadingAutoPanoAssetBundle = autoPanoCreateRequest.assetBundle;
                            autoPanoCreateRequest = null;
                            // Loads all assets asynchronously; the request's asset, the first one
                            // loaded, is used as the texture.
                            autoPanoLoadRequest = loadingAutoPanoAssetBundle.LoadAllAssetsAsync();
                        }
                        catch (Exception ex) {
                            log.Error(ex,$"error creating auto panorama texture load request from asset budle panoframe{loadingAutoPanorama.frame}");
                            loadingAutoPanoAssetBundle = null;
                            autoPanoCreateRequest = null;
                            loadingAutoPanoramaTask = null;
                            loadingAutoPanorama = null;
                        }
                    }
                }
                else if (autoPanoLoadRequest != null) {
                    if (autoPanoLoadRequest.isDone) {
                        // The previous auto bundle is only unloaded and hidden once the new
                        // texture is ready, so the old panorama stays on screen during the load.
                        if (loadedAutoPanorama != null) {
                            try {
                                loadedAutoPanorama = null;
                                loadedAutoPanoramaAssetBundle.Unload(true);
                                loadedAutoPanoramaAssetBundle = null;
                                HidePanorama();
                            } catch (Exception ex) {
                                log.Error(ex,
                                    $"error unloading auto current auto panorama");
                                loadedAutoPanoramaAssetBundle = null;
                                loadedAutoPanorama = null;
                            }
                        }

                        try {
                            // The loaded asset must be a Texture2D; a failed cast lands in the
                            // catch and leaves no panorama loaded.
                            loadedAutoPanorama = new ARPanorama(loadingAutoPanorama, (Texture2D)autoPanoLoadRequest.asset);
                            loadedAutoPanoramaAssetBundle = loadingAutoPanoAssetBundle;
                            log.Info($"Auto panorama successgully loaded frame:{loadedAutoPanorama.Frame}");
                        }
                        catch (Exception ex) {
                            log.Error(ex,
                                $"error loading auto panorama texture");
                            loadedAutoPanorama = null;
                            loadedAutoPanoramaAssetBundle = null;
                        }

                        // Loading state is cleared whether or not the panorama was created.
                        autoPanoLoadRequest = null;
                        loadingAutoPanorama = null;
                        loadingAutoPanoAssetBundle = null;
                        if (loadedAutoPanorama != null) {
                            ShowPanorama(loadedAutoPanorama);
                        }
                    }
                }
            } else {
                // Manual modes wait until the player's actual direction matches the requested one.
                if (videoPlayer.IsRear != videoPlayer.IntendedRear) {
                    return;
                }

                // Clearing auto panorama asynchronous code if panorama mode is manual
                if (loadingAutoPanorama != null) {
                    loadingAutoPanoramaTask = null;
                    if (autoPanoCreateRequest != null && autoPanoCreateRequest.assetBundle != null) {
                        autoPanoCreateRequest.assetBundle.Unload(true);
                    }
                    if (loadingAutoPanoAssetBundle != null) {
                        loadingAutoPanoAssetBundle.Unload(true);
                    }
                    autoPanoCreateRequest = null;
                    autoPanoLoadRequest = null;
                    loadingAutoPanorama = null;
                    loadingAutoPanoAssetBundle = null;
                }
                // Leaving auto mode also unloads the auto panorama on screen.
                if (loadedAutoPanorama != null) {
                    loadedAutoPanorama = null;
                    loadedAutoPanoramaAssetBundle.Unload(true);
                    loadedAutoPanoramaAssetBundle = null;
                    HidePanorama();
                }

                if (panoramas.Count <= 0) {
                    return;
                }

                if (RouteVideo.Rider == null) {
                    return;
                }

                ARLaneObject mainRiderObject;
                // With panoramas switched off, or with no object for the followed rider, any
                // panorama is hidden.
                if (!AllowPanorama || !riderObjects.TryGetValue(RouteVideo.Rider.Id, out mainRiderObject)) {
                    HidePanorama();
                    return;
                }

                // The search window runs from 90 frames before the panorama's rear visibility edge
                // to its front edge. The extra 90 frames let the bundle and texture load before
                // the panorama is shown at the rear edge further down. For example, with frame
                // 5000, visibilityRear 100 and visibilityFront 300, loading starts after frame
                // 4810, display starts after 4900, and the panorama stays until 5300.
                ARPanoramaData panoramaData = panoramas.FirstOrDefault(
                    x => x.frame - x.visibilityRear - 90 < mainRiderObject.Frame &&
                         x.frame + x.visibilityFront > mainRiderObject.Frame
                );

                // With no panorama in range, or a different one on screen, any shown panorama is
                // hidden and the new one loads on a later frame.
                if (panoramaData == null || (SelectedPanorama != null && !SelectedPanorama.Frame.Equals(panoramaData.frame))) {
                    if (SelectedPanorama != null) {
                        HidePanorama();
                    }
                    return;
                }

                if (downloadedPanoramaAsset == null) {
                    // Loads the bundle synchronously from the panorama's url; on failure the
                    // panorama is dropped from the list so it is not tried again.
                    downloadedPanoramaAsset = AssetBundle.LoadFromFile(panoramaData.url);
                    if (downloadedPanoramaAsset == null) {
                        log.Error("panorama texture asset file load failed");
                        panoramas.Remove(panoramaData);
                        return;
                    }
                }

                // The bundle's first asset is the texture; an empty bundle is unloaded and its
                // panorama dropped.
                if (seletedPanoramaTexture == null) {
                    if (downloadedPanoramaAsset.LoadAllAssets().Length > 0) {
                        seletedPanoramaTexture = (Texture2D)downloadedPanoramaAsset.LoadAllAssets()[0];
                    } else {
                        log.Error("Reading texture from loaded asset has failed");
                        downloadedPanoramaAsset.Unload(false);
                        downloadedPanoramaAsset = null;
                        panoramas.Remove(panoramaData);
                    }
                }

                // Shows the panorama once the rider passes its rear visibility edge, and resets
                // the camera turn animation.
                if (seletedPanoramaTexture != null && SelectedPanorama == null && panoramaData.frame - panoramaData.visibilityRear < mainRiderObject.Frame) {
                    ShowPanorama(new ARPanorama(panoramaData, seletedPanoramaTexture));
                    panoRatationAnim = null;
                    panoLastTarget = null;
                }

            }

            // While a panorama shows, the panorama camera aims at the followed rider. The target
            // is 1.85 above the rider's model when that model is active and placed, and otherwise
            // the camera position for the rider's frame.
            if (SelectedPanorama != null && RouteVideo.Rider != null) {
                var deltaPosition = Vector3.zero;
                BaseRenderer riderRenderer;
                if (riderObjects.ContainsKey(RouteVideo.Rider.Id) && riderObjects[RouteVideo.Rider.Id].isActiveAndEnabled
                    && (riderRenderer = riderObjects[RouteVideo.Rider.Id] as BaseRenderer) != null
                    && riderRenderer.transform.position != ARObjectsController.DefaultObjectPosition) {

                    riderRenderer.UpdateTransform();
                    deltaPosition = riderRenderer.transform.position + 1.85f * Vector3.up - PanoramaCamera.transform.position;
                    // Field of view narrows by 20 per second down to 20 while the rider is at the
                    // finish, and otherwise widens by 5 per second up to 60.
                    if (riderRenderer.IsAtFinish) {
                        // Focusing on finishing rider
                        PanoramaCamera.fieldOfView = Mathf.Clamp(
                            PanoramaCamera.fieldOfView - Time.deltaTime * 20, 20f, 60f);
                    } else {
                        PanoramaCamera.fieldOfView = Mathf.Clamp(
                            PanoramaCamera.fieldOfView + Time.deltaTime * 5, 20f, 60f);
                    }
                } else {
                    float targetFrame = videoSync.GetVideoFrameAtDistance((float)RouteVideo.Rider.LapDistance);
                    deltaPosition = GetCameraPosition(targetFrame) -
                                    PanoramaCamera.transform.position;

                    // Without a model the field of view still widens toward 60, with
                    // MaxValueViewVisibleDistance as its lower bound.
                    PanoramaCamera.fieldOfView = Mathf.Clamp(
                        PanoramaCamera.fieldOfView + Time.deltaTime * 5, MaxValueViewVisibleDistance, 60f);
                }

                var targetRotation = Quaternion.LookRotation(deltaPosition, Vector3.up);

                // A change of followed rider starts a one-second turn from the current rotation.
                if (panoLastTarget != null && RouteVideo.Rider != panoLastTarget) {
                    panoRatationAnim = new QuaternionAnimation(PanoramaCamera.transform.rotation, targetRotation, 1f);
                }

                if (panoRatationAnim != null && !panoRatationAnim.IsFinished) {
                    // The turn's end point keeps tracking the moving rider until the last 0.1 s;
                    // after the turn finishes, the camera points straight at the target.
                    if (panoRatationAnim.RemainingTime > 0.1f) {
                        panoRatationAnim.UpdateTargetValue(targetRotation);
                    }
                    PanoramaCamera.transform.rotation = (Quaternion)panoRatationAnim.GetValue();
                } else {
                    PanoramaCamera.transform.rotation = targetRotation;
                }

                panoLastTarget = RouteVideo.Rider;
            }
        }

        /// <summary>
        /// Rear view negates the follow distance: Middle gives 5 facing forward and -5 facing rear.
        /// </summary>
        private void UpdateCameraFollowDistance() {
            NearViewMode = RiderCameraDistance == RiderCameraDistance.Near;

            float followDistance = GetCameraFollowDistance(RiderCameraDistance);
            RouteVideo.VideoPlayerControl.CameraFollowDistance = videoPlayer.IsRear ? (followDistance * -1f) : followDistance;
        }

        /// <summary>
        /// Follow distance per setting: 0 for first person, and 1.5, 5 and 10 for near, middle and
        /// far; any other value throws.
        /// </summary>
        public static float GetCameraFollowDistance(RiderCameraDistance distance) {
            switch (distance) {
                case RiderCameraDistance.FirstPerson:
                    return 0f;
                case RiderCameraDistance.Near:
                    return 1.5f;
                case RiderCameraDistance.Middle:
                    return 5f;
                case RiderCameraDistance.Far:
                    return 10f;
                default:
                    throw new ArgumentException("Unknown rider's camera distance.");
            }
        }

        /// <summary>
        /// Loads a jersey's textures once per controller and caches them. A reference is counted
        /// only when the manager reports the textures as freshly added, so ReleaseJerseyTextures
        /// unloads only what this controller loaded.
        /// </summary>
        private ModelTexturesList GetModelTextures(int jerseyId) {
            if (!loadedModelTextures.ContainsKey(jerseyId)) {
                bool freshlyAdded;
                ModelTexturesList textures = arManager.LoadModelTextures(jerseyId, out freshlyAdded);
                loadedModelTextures.Add(jerseyId, textures);
                if (freshlyAdded) {
                    loadedModelTexturesRefs.Add(jerseyId, 1);
                }
            }
            return loadedModelTextures[jerseyId];
        }

        private void ReleaseCustomModels() {
            ARCustomModelLoader.CleanModels();
        }

        /// <summary>
        /// Calls UnloadModelTextures once per counted reference, then empties both caches.
        /// </summary>
        private void ReleaseJerseyTextures() {
            foreach (int jerseyId in loadedModelTexturesRefs.Keys) {
                int instancesToRelease = loadedModelTexturesRefs[jerseyId];
                for (int i = 0; i < instancesToRelease; i++) {
                    arManager.UnloadModelTextures(jerseyId);
                }
            }
            loadedModelTextures.Clear();
            loadedModelTexturesRefs.Clear();
        }

        /// <summary>
        /// The back light copies the active camera's transform, which is the panorama camera while
        /// a panorama shows. The main light's direction and shadow strength follow the route at the
        /// current video frame.
        /// </summary>
        private void UpdateBackLight() {
            if (SelectedPanorama != null) {
                arBackLight.transform.position = PanoramaCamera.transform.position;
                arBackLight.transform.rotation = PanoramaCamera.transform.rotation;
            } else {
                arBackLight.transform.position = UnityCamera.transform.position;
                arBackLight.transform.rotation = UnityCamera.transform.rotation;
            }

            arLight.transform.rotation = Route.GetLightDirection(videoPlayer.CurrentFrame);
            arLight.shadowStrength = Route.GetShadowIntensity(videoPlayer.CurrentFrame);
        }

        /// <summary>
        /// Lateral offset is the road-side offset on the route's side minus 0.9 (0.6 × -1.5),
        /// mirrored for left-handed routes. A right side offset of 3 gives 2.1; on a left-handed
        /// route, a left side offset of 3 gives -2.1. Height is 0.02 above -CameraHeight, and scale
        /// is (0.6, 2.4, 0.6). Returns null when the object cannot be created.
        /// </summary>
        private ARObject CreateLiveSegmentGroundLabel(string path, float distance, string name) {
            // Construct live segment position data.
            float labelPrefabLength = 0.6f;
            float labelDistanceOffset = -1.5f;
            float labelFrame = videoSync.GetVideoFrameAtDistance(distance);
            float laneOffset = Route.LeftHanded ? Route.GetLeftSideOffset(labelFrame) : Route.GetRightSideOffset(labelFrame);
            float labelLateralOffset = (Route.LeftHanded ? -1 : 1) * (labelPrefabLength * labelDistanceOffset + laneOffset);
            float heightOffset = -Route.CameraHeight + 0.02f;
            Vector3 positionOffset = new Vector3(labelLateralOffset, heightOffset, 0);
            Vector3 rotationOffset = new Vector3(-90, 180, 0);
            Vector3 scaleOffset = new Vector3(1, 4, 1) * labelPrefabLength;

            // Create ARObject with calculated position.
            ARObject arObject = CreateARObject(path, distance, positionOffset, rotationOffset, scaleOffset, 0);

            if (arObject == null) {
                return null;
            }

            // Setup.
            arObject.name = name;
            arObject.VideoPlayer = videoPlayer;

            return arObject;
        }

        /// <summary>
        /// Riders that are not route riders are ignored.
        /// </summary>
        private void UpdateResolver_RiderAdded(IRider rider) {
            var routeRider = rider as IRouteRider;
            if (routeRider == null) {
                return;
            }

            AddRider(routeRider);
        }

        private void UpdateResolver_RiderRemoved(int riderId) {
            RemoveRider(riderId);
        }

        /// <summary>
        /// Duplicate ids are ignored. No object is created here; UpdateRidersVisibility creates one
        /// once the rider comes into view.
        /// </summary>
        private void AddRider(IRouteRider rider) {
            if (riders.ContainsKey(rider.Id)) {
                return;
            }

            riders.Add(rider.Id, rider);
        }

        /// <summary>
        /// Unknown ids do nothing; otherwise the rider, its object and its labels are all removed.
        /// </summary>
        private void RemoveRider(int riderId) {
            if (!riders.ContainsKey(riderId)) {
                return;
            }

            riders.Remove(riderId);
            DestroyRider(riderId);
            DestroyRiderTitle(riderId);
        }

        /// <summary>
        /// Builds a full model for the sport profile and gender. Cycling uses a RiderRenderer with
        /// jersey, helmet and bike textures, with a time-trial setup when BikeType says so; running
        /// uses a RunnerRenderer with jersey only. The model starts at DefaultObjectPosition on
        /// layer 9, is registered in riderObjects and arObjects, and becomes mainRiderObject for
        /// the followed rider. A lane of -1 keeps the renderer's own lane. Any other profile
        /// returns null and registers nothing. The id must not already be in riderObjects, since
        /// Add throws on duplicates.
        /// </summary>
        private BaseRenderer CreateRiderModel(IRouteRider rider, float lane) {
            GameObject riderGameObject;

            if (sportProfile == SportProfile.Cycling) {
                bool isTimeTrial = rider.BikeType == BikeType.TimeTrial;
                if (rider.Gender == UserGender.Male) {
                    riderGameObject = Instantiate(BikerMalePrefab);
                    riderGameObject.name = "RiderMale " + rider.Id;
                    var riderRenderer = riderGameObject.AddComponent<RiderRenderer>();
                    riderRenderer.Initialize(isMale: true, isTimeTrial: isTimeTrial);
                } else {
                    riderGameObject = Instantiate(BikerFemalePrefab);
                    riderGameObject.name = "RiderFemale " + rider.Id;
                    var riderRenderer = riderGameObject.AddComponent<RiderRenderer>();
                    riderRenderer.Initialize(isMale: false, isTimeTrial: isTimeTrial);
                }

                riderGameObject.transform.parent = transform;
                riderGameObject.transform.position = ARObjectsController.DefaultObjectPosition;
                riderGameObject.layer = 9;

                RiderRenderer renderer = riderGameObject.GetComponent<RiderRenderer>();
                renderer.Route = Route;
                renderer.VideoSync = videoSync;
                renderer.VideoPlayer = videoPlayer;
                renderer.ColorUser = rider.UserColor;
                renderer.ColorSkin = rider.SkinColor;

                ModelTexturesList textures = GetModelTextures(rider.JerseyId);
                renderer.JerseyTexture = textures.JerseyTexture;
                renderer.HelmTexture = textures.HelmTexture;
                renderer.BikeTexture = textures.BikeTexture;

                if (lane != -1f) {
                    renderer.Lane = lane;
                }

                riderObjects.Add(rider.Id, renderer);
                arObjects.Add(renderer);

                if (IsMainRider(rider)) {
                    mainRiderObject = renderer;
                }

                return renderer;
            } else if (sportProfile == SportProfile.Running) {
                if (rider.Gender == UserGender.Male) {
                    riderGameObject = Instantiate(RunnerMalePrefab);
                    riderGameObject.name = "RunnerMale " + rider.Id;
                    var runnerRenderer = riderGameObject.AddComponent<RunnerRenderer>();
                    runnerRenderer.Initialize(isMale: true);
                } else {
                    riderGameObject = Instantiate(RunnerFemalePrefab);
                    riderGameObject.name = "RunnerFemale " + rider.Id;
                    var runnerRenderer = riderGameObject.AddComponent<RunnerRenderer>();
                    runnerRenderer.Initialize(isMale: false);
                }

                riderGameObject.transform.parent = transform;
                riderGameObject.transform.position = ARObjectsController.DefaultObjectPosition;
                riderGameObject.layer = 9;

                RunnerRenderer renderer = riderGameObject.GetComponent<RunnerRenderer>();
                renderer.Route = Route;
                renderer.VideoSync = videoSync;
                renderer.VideoPlayer = videoPlayer;
                renderer.ColorUser = rider.UserColor;
                renderer.ColorSkin = rider.SkinColor;

                ModelTexturesList textures = GetModelTextures(rider.JerseyId);
                renderer.JerseyTexture = textures.JerseyTexture;

                if (lane != -1f) {
                    renderer.Lane = lane;
                }

                riderObjects.Add(rider.Id, renderer);
                arObjects.Add(renderer);

                if (IsMainRider(rider)) {
                    mainRiderObject = renderer;
                }

                return renderer;
            }

            return null;
        }

        /// <summary>
        /// Lightweight lane object without a model, used for riders that only get a label.
        /// Registration, lane rule and main-rider handling match CreateRiderModel.
        /// </summary>
        private ARLaneObject CreateRiderObject(IRouteRider rider, float lane) {
            var arObject = new GameObject("RiderObject " + rider.Id) {
                transform = {
                    parent = transform
                }, layer = 9
            }.AddComponent<ARLaneObject>();

            arObject.Route = Route;
            arObject.VideoSync = videoSync;
            arObject.VideoPlayer = videoPlayer;

            if (lane != -1f) {
                arObject.Lane = lane;
            }

            riderObjects.Add(rider.Id, arObject);
            arObjects.Add(arObject);

            if (IsMainRider(rider)) {
                mainRiderObject = arObject;
            }

            return arObject;
        }

        /// <summary>
        /// Removes the object from both collections before destroying its game object, and clears
        /// mainRiderObject if it was this one. Labels are handled separately by DestroyRiderTitle.
        /// </summary>
        private void DestroyRider(int riderId) {
            ARLaneObject riderObject;
            if (riderObjects.TryGetValue(riderId, out riderObject)) {
                arObjects.Remove(riderObject);
                riderObjects.Remove(riderId);

                if (riderObject == mainRiderObject) {
                    mainRiderObject = null;
                }

                Destroy(riderObject.gameObject);
            }
        }

        /// <summary>
        /// Builds the full label. GhostRider gets a ghost icon. StravaRider gets an effort icon for
        /// Kom, Qom or Pr (no icon otherwise) and no border. Any other rider shows its avatar url
        /// with a border in its user colour. StravaRider gets no value view. The id must not be in
        /// riderNameViews yet, since Add throws on duplicates.
        /// </summary>
        private void CreateRiderTitle(IRouteRider rider) {
            var nameView = UIRect.Create<RiderNameView>(transform, "Name " + rider.Id);
            nameView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            nameView.gameObject.layer = 9;

            nameView.NameLabel.Font = Fonts.WorkSansBlack;
            nameView.SetName(rider.NameShort);
            if (rider is GhostRider) {
                nameView.SetAvatarResourceIcon(AvatarView.IconType.Ghost);
                nameView.SetAvatarBorderColor(rider.UserColor);
                nameView.SetAvatarBorderWidth(2f);
            } else {
                StravaRider stravaRider = rider as StravaRider;
                if (stravaRider != null) {
                    switch (stravaRider.EffortType) {
                        case EffortType.Kom:
                            nameView.SetAvatarResourceIcon(AvatarView.IconType.StravaKom);
                            break;
                        case EffortType.Qom:
                            nameView.SetAvatarResourceIcon(AvatarView.IconType.StravaQom);
                            break;
                        case EffortType.Pr:
                            nameView.SetAvatarResourceIcon(AvatarView.IconType.StravaPr);
                            break;
                    }
                    nameView.SetAvatarBorderColor(Color.clear);
                    nameView.SetAvatarBorderWidth(0f);
                } else {
                    nameView.SetAvatarUrl(rider.AvatarUrl);
                    nameView.SetAvatarBorderColor(rider.UserColor);
                    nameView.SetAvatarBorderWidth(2f);
                }
            }

            // Background colour follows the precedence in GetRiderTitleBackgroundColor.
            nameView.BackgroundColor = GetRiderTitleBackgroundColor(rider);
            nameView.SetCornerRadius(float.MaxValue);
            nameView.TrimSize();

            riderNameViews.Add(rider.Id, nameView);

            if (!(rider is StravaRider)) {
                var valueView = UIRect.Create<RiderValueView>(transform, "Value " + rider.Id);
                valueView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                valueView.gameObject.layer = 9;

                riderValueViews.Add(rider.Id, valueView);
            }
        }

        /// <summary>
        /// Placeholder label: an empty 150 by 26 world-space canvas with a matching BoxCollider,
        /// which gives GetVisibleRiderTitles a raycast target. UpdateRiderTitlesVisibility replaces
        /// it with a full RiderNameView once it counts as visible.
        /// </summary>
        private void CreateRiderTitleObject(IRouteRider rider) {
            UIRect riderTitle = UIRect.Create<UIRect>(transform, "TitleObject " + rider.Id);
            riderTitle.Size = new Vector2(150f, 26f);
            riderTitle.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            riderTitle.gameObject.layer = 9;

            Canvas canvas = riderTitle.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;

            BoxCollider collider = riderTitle.AddComponent<BoxCollider>();
            collider.size = riderTitle.Size;

            riderNameViews.Add(rider.Id, riderTitle);
        }

        /// <summary>
        /// Either view may be absent; each one present is removed from its dictionary and
        /// destroyed.
        /// </summary>
        private void DestroyRiderTitle(int riderId) {
            UIRect nameView;
            if (riderNameViews.TryGetValue(riderId, out nameView)) {
                riderNameViews.Remove(riderId);
                Destroy(nameView.gameObject);
            }
            RiderValueView valueView;
            if (riderValueViews.TryGetValue(riderId, out valueView)) {
                riderValueViews.Remove(riderId);
                Destroy(valueView.gameObject);
            }
        }

        /// <summary>
        /// Sets lean on cycling models only. The angle is atan(speed² × curvature / 9.81) in
        /// degrees, with route curvature plus the renderer's own. Above 20° the angle is softened
        /// as 20 + 10.5 × atan((a - 20) / 10.5), clamped to ±35°, and limited to a change of 60°
        /// per second. Example: speed 10 and curvature 0.05 give atan(0.51) = 27.0°, softened to
        /// about 26.2°. Zero curvature sets 0 at once. The y component carries the lane-changing
        /// direction, clamped to ±6.
        /// </summary>
        private void UpdateRidersLean() {
            const float maxSlopeAngle = 20f;
            const float maxMaximumSlopeAngle = 30.5f;
            const float maxLeanAngle = 35f;
            const float maxLaneChangingDirection = 6f;
            const float leanAngleSpeed = 60f;
            const float leanLaneSpeed = 6f;

            foreach (var pair in riderObjects) {
                var renderer = pair.Value as RiderRenderer;
                if (renderer == null) {
                    continue;
                }

                float frame = renderer.Frame;
                float curvature = Route.GetTrajectoryCurvature(frame);
                curvature += renderer.Curvature;
                float leanAngle;
                if (curvature == 0) {
                    leanAngle = 0;
                } else {
                    double speed = riders[pair.Key].Speed;
                    leanAngle = Mathf.Rad2Deg * Mathf.Atan((float)(speed * speed * curvature / 9.81));

                    float positiveSign = leanAngle >= 0 ? 1 : -1;
                    float unclampedAngle = Mathf.Abs(leanAngle);
                    if (unclampedAngle > maxSlopeAngle) {
                        unclampedAngle = Mathf.Atan((unclampedAngle - maxSlopeAngle) / (maxMaximumSlopeAngle - maxSlopeAngle))
                                             * (maxMaximumSlopeAngle - maxSlopeAngle) + maxSlopeAngle;
                        leanAngle = unclampedAngle * positiveSign;
                    }
                    leanAngle = Mathf.Clamp(leanAngle, -maxLeanAngle, maxLeanAngle);

                    float fromLeanAngle = renderer.Lean.z;
                    leanAngle = Mathf.Clamp(leanAngle,
                        fromLeanAngle - leanAngleSpeed * Time.deltaTime,
                        fromLeanAngle + leanAngleSpeed * Time.deltaTime);
                }

                float leanDirection = renderer.LaneChangingDirection;
                leanDirection = Mathf.Clamp(leanDirection, -maxLaneChangingDirection, maxLaneChangingDirection);

                renderer.Lean = new Vector3(0f, leanDirection, leanAngle);
            }
        }

        /// <summary>
        /// Chooses which riders get a model, a label only, or nothing. It keeps riders whose delta
        /// from the camera distance lies strictly between -riderDistanceNames and
        /// riderDistanceModels. Riders beyond the usable lanes are dropped unless they are the
        /// followed rider or the group leader. The rest are split into negative and non-negative
        /// deltas, each sorted nearest first, and fill up to VisibleRiderTitlesLimit slots. Models
        /// go to the nearest riders, up to VisibleModelsLimit.
        /// </summary>
        private void UpdateVisibleRiders() {
            float MaxDistanceVisibility = ARObject.MaxDistanceVisibilityModels;
            float MaxDistanceVisibilityTitles = MaximumVisibilityDistance;
            float cameraDistance = CameraDistance;
            // When AllowStartOrder is set and the camera is under 200 into the route, models reach
            // only MaxDistanceVisibilityModels and the region width is StartRegionRouteWidth.
            bool isRider1stPerson = AllowStartOrder && cameraDistance < 200f;
            float riderDistanceModels = isRider1stPerson ? MaxDistanceVisibility : MaxDistanceVisibilityTitles;
            // Facing forward, negative deltas reach only 1 (raised below to the overtaking
            // threshold + 1); facing rear they reach the full title range.
            float riderDistanceNames = videoPlayer.IsRear ? MaxDistanceVisibilityTitles : 1f;
            int titlesLimit = VisibleRiderTitlesLimit;
            int frontRidersCount = 5;

            // With a panorama, distances are measured from the followed rider's model, and half
            // the title slots go to the first list.
            if (SelectedPanorama != null && RouteVideo.Rider != null) {
                cameraDistance = GetModelRouteDistance(RouteVideo.Rider.Id, (float)RouteVideo.Rider.LapDistance);
                riderDistanceNames = isRider1stPerson ? MaxDistanceVisibility : MaxDistanceVisibilityTitles;
                frontRidersCount = titlesLimit / 2;
            }

            riderDistanceNames = Mathf.Max(riderDistanceNames, GetOvertakingThreshold(cameraDistance) + 1f);

            float startDistance = cameraDistance - riderDistanceNames;
            float finishDistance = cameraDistance + riderDistanceModels;

            float regionWidth;
            if (isRider1stPerson) {
                regionWidth = StartRegionRouteWidth;
            } else {
                float startFrame = videoSync.GetVideoFrameAtDistance(startDistance);
                float finishFrame = videoSync.GetVideoFrameAtDistance(finishDistance);
                float startWidth = Route.GetLeftSideOffset(startFrame) + Route.GetRightSideOffset(startFrame);
                float finishWidth = Route.GetLeftSideOffset(finishFrame) + Route.GetRightSideOffset(finishFrame);
                regionWidth = 0.5f * (startWidth + finishWidth);
            }
            // Number of lanes that fit the region. For example, width 6 and LaneWidth 1.5 give
            // maxLane 4, and the 0.5 margin (none while paused) gives sideMaxLane 3.5 for newly
            // placed riders.
            float maxLane = regionWidth / LaneWidth;

            float maxLaneMargin = paused ? 0f : 0.5f;
            float sideMaxLane = Math.Max(0f, maxLane - maxLaneMargin);
            List<VisibleRiderItem> frontRiders = new List<VisibleRiderItem>();
            List<VisibleRiderItem> behindRiders = new List<VisibleRiderItem>();

            // Resetting panorama visible riders if pivot rider is changed
            if (SelectedPanorama == null || RouteVideo.Rider == null || RouteVideo.Rider.Id != panoramaRidersPivotId) {
                panoramaRiders = null;
                panoramaRidersPivotId = -1;
            }
            // Resetting panorama visible riders if pivot rider is paused
            if (panoramaRidersPivotId != -1 && riderObjects.ContainsKey(panoramaRidersPivotId)) {
                var panoPivotModel = riderObjects[panoramaRidersPivotId] as BaseRenderer;
                if ((panoPivotModel != null && panoPivotModel.Paused) || riders[panoramaRidersPivotId].Speed == 0) {
                    panoramaRiders = null;
                    panoramaRidersPivotId = -1;
                }
            }

            IEnumerable<IRouteRider> visibleRiders = riders.Values;

            if (SelectedPanorama != null && panoramaRiders != null) {
                // Only show panorama riders while panorama image
                visibleRiders = panoramaRiders;
            }

            foreach (IRouteRider iRider in visibleRiders) {
                if (iRider.IsAtFinish) {
                    continue;
                }

                StravaRider stravaRider = iRider as StravaRider;
                if (stravaRider != null && !LiveSegmentsEnabled) {
                    continue;
                }

                float riderDistance = GetModelRouteDistance(iRider.Id, (float)iRider.LapDistance);
                float deltaDistance = riderDistance - cameraDistance;
                // On multi-lap routes, a rider is measured across the lap seam when the shifted
                // distance falls in the window. For example, with lap length 5000, camera at 4990
                // and rider at 10, the shifted 5010 gives delta 20.
                if (IsMultilap) {
                    if (riderDistance + lapLength >= startDistance && riderDistance + lapLength <= finishDistance) {
                        deltaDistance = riderDistance + (float)lapLength - cameraDistance;
                    } else if (riderDistance - lapLength >= startDistance && riderDistance - lapLength <= finishDistance) {
                        deltaDistance = riderDistance - (float)lapLength - cameraDistance;
                    }
                }

                if (deltaDistance <= -riderDistanceNames || deltaDistance >= riderDistanceModels) {
                    continue;
                }

                float lane = -1;

                ARLaneObject riderObject;
                // A rider with an object keeps its lane, marked -1 in the item. One past maxLane
                // is dropped, or, for the followed rider or group leader, pinned at maxLane with
                // lane drift and lean reset.
                if (riderObjects.TryGetValue(iRider.Id, out riderObject)) {
                    if (riderObject.Lane > maxLane) {
                        if (!IsMainRider(iRider) && !IsGroupLeader(iRider)) {
                            continue;
                        }

                        riderObject.Lane = maxLane;
                        riderObject.DeltaLane = 0f;
                        UpdateRiderCurvature(riderObject, 0f, Time.deltaTime);
                        UpdateLaneChangingDirection(riderObject, 0f, Time.deltaTime);
                    }
                } else {
                    // A new rider gets a computed lane and is limited to sideMaxLane in the same
                    // way.
                    lane = GetLane((float)iRider.RouteDistance, riderDistance);
                    if (lane > sideMaxLane) {
                        if (!IsMainRider(iRider) && !IsGroupLeader(iRider)) {
                            continue;
                        }

                        lane = maxLane;
                    }
                }

                VisibleRiderItem item = new VisibleRiderItem {
                    Rider = iRider,
                    DeltaDistance = deltaDistance,
                    ModelDistance = riderDistance,
                    Lane = lane
                };

                if (deltaDistance < 0) {
                    frontRiders.Add(item);
                } else {
                    behindRiders.Add(item);
                }
            }

            // Negative deltas sort descending (-1 before -5) and non-negative ones ascending, so
            // both lists start with the nearest rider.
            frontRiders.Sort((p1, p2) => p2.DeltaDistance.CompareTo(p1.DeltaDistance));
            behindRiders.Sort((p1, p2) => p1.DeltaDistance.CompareTo(p2.DeltaDistance));

            // Packs newly placed riders side by side and drops those pushed past sideMaxLane.
            RemoveRidersOutside(frontRiders, sideMaxLane);
            RemoveRidersOutside(behindRiders, sideMaxLane);

            // groups leader should always be first one
            if (GroupLeaderUserId > 0) {
                PrioritizeRider(frontRiders, i => IsGroupLeader(i.Rider));
                PrioritizeRider(behindRiders, i => IsGroupLeader(i.Rider));
            }
            // main rider should always be first one
            PrioritizeRider(frontRiders, i => IsMainRider(i.Rider));
            // Because this runs after the leader step, the followed rider ends at index 0 and a
            // group leader at index 1 when both are present.
            PrioritizeRider(behindRiders, i => IsMainRider(i.Rider));

            List<VisibleRiderItem> sortedVisibleRiders = new List<VisibleRiderItem>();

            // Facing forward, up to frontRidersCount negative-delta riders are taken first, then
            // non-negative ones up to the title limit; rear view swaps the lists. For example,
            // with limit 30 and 8 negative riders, 5 are taken, then up to 25 from the other list.
            if (!videoPlayer.IsRear) {
                // Non-rear mode.
                int frontRidersLimit = Mathf.Min(frontRidersCount, frontRiders.Count);
                for (int i = 0; i < frontRidersLimit; i++) {
                    sortedVisibleRiders.Add(frontRiders[i]);
                }

                int behindRidersLimit = Mathf.Min(titlesLimit - frontRidersLimit, behindRiders.Count);
                for (int i = 0; i < behindRidersLimit; i++) {
                    sortedVisibleRiders.Add(behindRiders[i]);
                }
            } else {
                // Rear mode.
                int behindRidersLimit = Mathf.Min(frontRidersCount, behindRiders.Count);
                for (int i = 0; i < behindRidersLimit; i++) {
                    sortedVisibleRiders.Add(behindRiders[i]);
                }

                int frontRidersLimit = Mathf.Min(titlesLimit - behindRidersLimit, frontRiders.Count);
                for (int i = 0; i < frontRidersLimit; i++) {
                    sortedVisibleRiders.Add(frontRiders[i]);
                }
            }
            int modelsCount = 0;
            this.visibleRiders.Clear();
            foreach (var item in sortedVisibleRiders) {
                var rider = item.Rider;
                var deltaDistance = Math.Abs(item.DeltaDistance);
                // Within MaxDistanceVisibilityModels - 5, a rider gets a model while the count is
                // under VisibleModelsLimit, and a near rider over that limit is not added at all.
                // Farther riders within the title distance - 5 get a label only, while the set
                // holds fewer than titlesLimit entries.
                if (deltaDistance < MaxDistanceVisibility - 5) {
                    if (modelsCount < VisibleModelsLimit) {
                        item.ShowModel = true;
                        this.visibleRiders.Add(rider.Id, item);
                        modelsCount++;
                    }
                } else if (deltaDistance < MaxDistanceVisibilityTitles - 5 && this.visibleRiders.Count < titlesLimit) {
                    item.ShowModel = false;
                    this.visibleRiders.Add(rider.Id, item);
                }
            }
            VisibleModels = modelsCount;

            // On the first frame of a panorama, the chosen riders are stored so the set stays
            // fixed while the panorama shows.
            if (SelectedPanorama != null && RouteVideo.Rider != null && panoramaRiders == null) {
                // Saving riders list while panoramic image visible to save their positions
                panoramaRiders = new List<IRouteRider>();
                foreach (VisibleRiderItem riderItem in this.visibleRiders.Values) {
                    panoramaRiders.Add(riderItem.Rider);
                }
                panoramaRidersPivotId = RouteVideo.Rider.Id;
            }
        }

        /// <summary>
        /// Walks the nearest-first list over new riders only, skipping Lane -1, the followed rider
        /// and the leader. The first new rider becomes the anchor. Each later one has its lane
        /// raised by the collision parameter against the anchor's route distance and overtaking
        /// threshold. A rider pushed past maxLane is marked float.MaxValue and removed at the end;
        /// otherwise it becomes the new anchor.
        /// </summary>
        private void RemoveRidersOutside(List<VisibleRiderItem> sortedList, float maxLane) {
            VisibleRiderItem lastNotOutside = null;
            foreach (var item in sortedList) {
                if (item.Lane == -1 || IsMainRider(item.Rider) || IsGroupLeader(item.Rider)) {
                    continue;
                }

                if (lastNotOutside == null) {
                    lastNotOutside = item;
                    continue;
                }

                var lastDistance = (float)lastNotOutside.Rider.RouteDistance;
                var currentDistance = (float)item.Rider.RouteDistance;
                var threshold = GetOvertakingThreshold(lastDistance);
                var collision = GetCollisionParameter(lastDistance, currentDistance, threshold);
                item.Lane += collision;

                if (item.Lane > maxLane) {
                    item.Lane = float.MaxValue;
                } else {
                    lastNotOutside = item;
                }
            }

            sortedList.RemoveAll(i => { return (i.Lane == float.MaxValue); });
        }

        /// <summary>
        /// Moves the first match to index 0 and keeps the others' order; no match leaves the list
        /// unchanged.
        /// </summary>
        private void PrioritizeRider(List<VisibleRiderItem> list, Predicate<VisibleRiderItem> predicate) {
            var riderIndex = list.FindIndex(predicate);
            if (riderIndex != -1) {
                var riderItem = list[riderIndex];
                list.RemoveAt(riderIndex);
                list.Insert(0, riderItem);
            }
        }

        /// <summary>
        /// Applies the chosen set. Objects of riders not chosen are destroyed with their labels,
        /// except a rider at the finish whose object still has a visibility level above 0. Chosen
        /// riders switch between full model and placeholder as ShowModel changes, keeping their
        /// lane. New riders also get a placeholder label. Nothing runs until the video player is
        /// initialized.
        /// </summary>
        private void UpdateRidersVisibility() {
            if (!videoPlayer.Initialized) {
                return;
            }

            UpdateVisibleRiders();

            // Keys are copied because DestroyRider removes entries from riderObjects.
            foreach (var item in riderObjects.Keys.ToArray()) {
                if (!this.visibleRiders.ContainsKey(item)) {
                    var riderObject = riderObjects[item];
                    if (!riderObject.IsAtFinish || riderObject.VisibilityLevel <= 0) {
                        DestroyRider(item);
                        DestroyRiderTitle(item);
                    }
                }
            }

            foreach (VisibleRiderItem item in this.visibleRiders.Values) {
                IRouteRider rider = item.Rider;
                bool showModel = item.ShowModel;

                ARLaneObject riderObject;
                if (riderObjects.TryGetValue(rider.Id, out riderObject)) {
                    if (riderObject is BaseRenderer) {
                        if (!showModel) {
                            var riderLane = riderObject.Lane;
                            DestroyRider(rider.Id);
                            CreateRiderObject(rider, riderLane);
                        }
                    } else {
                        if (showModel) {
                            float riderLane = riderObject.Lane;
                            DestroyRider(rider.Id);
                            CreateRiderModel(rider, riderLane);
                        }
                    }
                } else {
                    if (showModel) {
                        CreateRiderModel(rider, item.Lane);
                    } else {
                        CreateRiderObject(rider, item.Lane);
                    }

                    CreateRiderTitleObject(rider);
                }
            }
        }

        /// <summary>
        /// Every second, fades labels and value views in or out over 0.3 s based on the occlusion
        /// result, disabling canvases after a fade-out so hidden labels are not drawn. A
        /// placeholder that becomes visible is replaced with a full label.
        /// </summary>
        private void UpdateRiderTitlesVisibility() {
            Dictionary<int, bool> titlesVisibility = GetVisibleRiderTitles();
            foreach (int riderId in titlesVisibility.Keys) {
                bool titleVisible = titlesVisibility[riderId];
                UIRect titleView = riderNameViews[riderId];
                RiderNameView nameView = titleView as RiderNameView;
                if (titleVisible && nameView == null) {
                    DestroyRiderTitle(riderId);
                    CreateRiderTitle(riders[riderId]);
                }

                Canvas nameCanvas = titleView.GetComponent<Canvas>();
                if (titleVisible) {
                    if (!nameCanvas.enabled) {
                        nameCanvas.enabled = true;
                        titleView.SetAlphaAnimated(1, 0.3f);
                    }

                    RiderValueView valueView;
                    if (riderValueViews.TryGetValue(riderId, out valueView)) {
                        if (!valueView.CanvasComponent.enabled) {
                            valueView.CanvasComponent.enabled = true;
                            valueView.SetAlphaAnimated(1, 0.3f);
                        }
                    }
                } else {
                    if (nameCanvas.enabled) {
                        titleView.SetAlphaAnimated(0, 0.3f, () => {
                            nameCanvas.enabled = false;
                        });
                    }

                    RiderValueView valueView;
                    if (riderValueViews.TryGetValue(riderId, out valueView)) {
                        if (valueView.CanvasComponent.enabled) {
                            valueView.SetAlphaAnimated(0, 0.3f, () => { valueView.CanvasComponent.enabled = false; });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each LateUpdate places every label over its rider's object. Labels are hidden when rider
        /// labels are off, the object is inactive, it is beyond MaximumVisibilityDistance, or it is
        /// closer than 3 with no panorama shown. Value views show only within
        /// MaxValueViewVisibleDistance.
        /// </summary>
        private void UpdateRiderTitles() {
            foreach (var riderId in riderNameViews.Keys) {
                ARLaneObject riderRenderer = riderObjects[riderId];
                UIRect nameView = riderNameViews[riderId];
                RiderValueView valueView;
                riderValueViews.TryGetValue(riderId, out valueView);

                float distance = Vector3.Distance(riderRenderer.transform.position, UnityCamera.transform.position);
                if (!RiderLabelsEnabled || !riderRenderer.gameObject.activeSelf || distance > MaximumVisibilityDistance || (SelectedPanorama == null && distance < 3f)) {
                    nameView.Active = false;
                    if (valueView != null) {
                        valueView.Active = false;
                    }
                    continue;
                } else {
                    nameView.Active = true;
                    if (valueView != null) {
                        valueView.Active = distance < MaxValueViewVisibleDistance;
                    }
                }

                // The distance fade is only written while it is below 1.
                var nameViewAlpha = GetNameViewAlpha(distance);
                if (nameViewAlpha < 1f) {
                    nameView.Alpha = nameViewAlpha;
                }

                var valueViewAlpha = GetValueViewAlpha(distance);
                if (valueViewAlpha < 1f && valueView != null) {
                    valueView.Alpha = valueViewAlpha;
                }

                // Running hides the value view, and alpha 0 also keeps the name at its low
                // position.
                if (sportProfile == SportProfile.Running) {
                    if (valueView != null) {
                        valueView.Active = false;
                    }
                    valueViewAlpha = 0;
                }

                // Scale follows GetDistanceScale (fixed at 1 with a panorama), with a minimum of
                // 0.1, times 5 × uiScale.
                float scale = SelectedPanorama != null ? 1f : GetDistanceScale(distance);
                scale = Mathf.Max(0.1f, scale);
                Vector3 scaleVector = 5 * uiScale * scale;

                // Labels face the camera. Outside panoramas they turn 180° for riders below the
                // camera distance and again in rear view, so both turns together cancel out.
                Quaternion rotation = UnityCamera.transform.rotation;
                if (SelectedPanorama != null) {
                    rotation = PanoramaCamera.transform.rotation;
                } else {
                    if (riderRenderer.Distance < CameraDistance) {
                        rotation *= Quaternion.Euler(0f, 180f, 0f);
                    }
                    if (videoPlayer.IsRear) {
                        rotation *= Quaternion.Euler(0f, 180f, 0f);
                    }
                }

                // Fade rate is given the points (MaxDistanceVisibilityModels - 5, 1) and
                // (MaxDistanceVisibilityModels, 0) and clamped to 0..1. It moves the base height
                // from 0.6 down to -0.5 × RiderScale as the rider leaves model range.
                float positionFadeRate = VTMath.Lerp(ARObject.MaxDistanceVisibilityModels - 5, 1f,
                    ARObject.MaxDistanceVisibilityModels, 0f, distance);
                positionFadeRate = Mathf.Clamp01(positionFadeRate);
                float rangeBegin = -0.5f * Route.RiderScale;
                float rangeEnd = 0.6f * Route.RiderScale;
                float positionY = Mathf.Lerp(rangeBegin, rangeEnd, positionFadeRate);

                // The name sits just above the base when the value view is hidden, and above a
                // 14-unit model height plus the value view when shown; value alpha blends between
                // the two heights.
                float riderModelHeight = 14f;
                float nameViewLowPosY = positionY + scaleVector.y * (0.5f * nameView.Height);
                float nameViewHighPosY = positionY + scaleVector.y * (riderModelHeight + 0.5f * nameView.Height + 5);
                float labelsPosY = Mathf.Lerp(nameViewLowPosY, nameViewHighPosY, valueViewAlpha);

                // Offsets by the object's scaled PositionOffset.y, so labels follow the body's
                // shift.
                var ridersBodyShift = -Route.RiderScale * riderRenderer.PositionOffset.y;

                nameView.transform.localScale = scaleVector;
                nameView.transform.position = riderRenderer.transform.position + rotation * new Vector3(0f, labelsPosY + ridersBodyShift, 0f);
                nameView.transform.rotation = rotation;

                if (valueView != null) {
                    float valueViewPositionY = positionY + scaleVector.y * (0.5f * riderModelHeight);

                    valueView.transform.localScale = scaleVector;
                    valueView.transform.position = riderRenderer.transform.position + rotation * new Vector3(0f, valueViewPositionY + ridersBodyShift, 0f);
                    valueView.transform.rotation = rotation;
                }
            }
        }

        /// <summary>
        /// Every 0.5 s writes power into visible value views. In %FTP, power 250 with Ftp 200 gives
        /// 125. In W/kg, 250 / 75 gives 3.33. A zero Ftp or weight shows 0, and other units leave
        /// the text unchanged. Progress maps power from half to 1.5 × Ftp onto 0..1: 250 with Ftp
        /// 200 gives (250 - 100) / 200 = 0.75. With Ftp 0, InverseLerp returns 0.
        /// </summary>
        private void UpdateRiderTitlesValues() {
            foreach (var riderId in riderNameViews.Keys) {
                RiderValueView valueView;
                if (riderValueViews.TryGetValue(riderId, out valueView)
                    && valueView.Active && valueView.CanvasComponent.enabled) {

                    var rider = riders[riderId];

                    double power = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(power)) {
                        power = 0;
                    }

                    if (PowerUnit == PowerUnit.Ftp) {
                        valueView.SetUnit("%FTP");
                        double percentFtp = 0;
                        if (rider.Ftp > 0) {
                            percentFtp = 100 * (power / rider.Ftp);
                        }
                        string valueString = PercentFormatter.FormatValue(percentFtp);
                        valueView.SetValue(valueString);
                    } else if (PowerUnit == PowerUnit.WattPerKg) {
                        double wattsKg = 0;
                        if (rider.Weight > 0) {
                            wattsKg = power / rider.Weight;
                        }
                        string[] parts = WattKgFormatter.FormatParts(wattsKg);
                        valueView.SetUnit(parts[1]);
                        valueView.SetValue(parts[0]);
                    }

                    float progress = Mathf.InverseLerp(0.5f * (float)rider.Ftp, 1.5f * (float)rider.Ftp, (float)power);
                    progress = Mathf.Clamp01(progress);

                    valueView.SetProgress(progress);
                }
            }
        }

        /// <summary>
        /// Casts a ray from the camera to each active label, which counts as visible only if the
        /// first hit is its own transform. A visible label is still hidden when it is what the rays
        /// toward the followed rider's or group leader's labels hit. The followed rider's and
        /// leader's own labels are always visible.
        /// </summary>
        private Dictionary<int, bool> GetVisibleRiderTitles() {
            Dictionary<int, bool> titlesVisibility = new Dictionary<int, bool>();

            var mainRiderId = RouteVideo.Rider != null ? RouteVideo.Rider.Id : -1;
            UIRect mainRiderTitle;
            riderNameViews.TryGetValue(mainRiderId, out mainRiderTitle);

            var leaderId = GetGroupLeaderId();
            UIRect leaderTitle;
            riderNameViews.TryGetValue(leaderId, out leaderTitle);

            Vector3 cameraPos = UnityCamera.transform.position;
            float maxRayDistance = MaximumVisibilityDistance;

            foreach (var riderId in riderNameViews.Keys) {
                UIRect titleView = riderNameViews[riderId];
                if (!titleView.Active) {
                    continue;
                }

                Vector3 cameraToTitle = titleView.transform.position - cameraPos;

                bool titleVisible = true;
                bool mainRiderVisible = false;
                bool leaderVisible = false;

                if (riderId != mainRiderId && riderId != leaderId) {
                    RaycastHit hit;
                    titleVisible = Physics.Raycast(cameraPos, cameraToTitle, out hit, maxRayDistance) && hit.transform == titleView.transform;
                    if (titleVisible && mainRiderTitle != null && mainRiderTitle.Active) {
                        cameraToTitle = mainRiderTitle.transform.position - cameraPos;
                        mainRiderVisible = Physics.Raycast(cameraPos, cameraToTitle, out hit, maxRayDistance) && hit.transform == titleView.transform;
                    }
                    if (titleVisible && leaderTitle != null && leaderTitle.Active) {
                        cameraToTitle = leaderTitle.transform.position - cameraPos;
                        leaderVisible = Physics.Raycast(cameraPos, cameraToTitle, out hit, maxRayDistance) && hit.transform == titleView.transform;
                    }
                }

                titlesVisibility[riderId] = titleVisible && !mainRiderVisible && !leaderVisible;
            }

            return titlesVisibility;
        }

        private bool IsMainRider(IRouteRider rider) {
            return RouteVideo.Rider != null && RouteVideo.Rider.Id == rider.Id;
        }

        /// <summary>
        /// Only a NetRider or TestRider can lead, matched by user id; a GroupLeaderUserId of 0 or
        /// less means there is no leader.
        /// </summary>
        private bool IsGroupLeader(IRouteRider rider) {
            if (rider is NetRider || rider is TestRider) {
                if (GroupLeaderUserId > 0) {
                    return rider.UserId == GroupLeaderUserId;
                }
            }

            return false;
        }

        /// <summary>
        /// Rider id of the group leader, or -1 when there is none.
        /// </summary>
        private int GetGroupLeaderId() {
            if (GroupLeaderUserId > 0) {
                foreach (var riderRole in this.riders.Values) {
                    if (riderRole.UserId == GroupLeaderUserId) {
                        return riderRole.Id;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Precedence: followed rider, then group leader, then StravaRider, then the default
        /// colour.
        /// </summary>
        private Color GetRiderTitleBackgroundColor(IRouteRider rider) {
            if (IsMainRider(rider)) {
                return Colors.Blue50;
            }

            if (IsGroupLeader(rider)) {
                return Colors.Yellow70;
            }

            if (rider is StravaRider) {
                return Colors.Strava;
            }

            return Colors.Black50;
        }

        /// <summary>
        /// Below 10 the scale grows linearly, so distance 5 gives 0.5. Up to
        /// MaxDistanceVisibilityModels, and then up to MaximumVisibilityDistance, it is 0.1 ×
        /// distance times a factor given end values 1 to 0.5, then 0.5 to 0.1. Negative or larger
        /// distances give 0.
        /// </summary>
        private float GetDistanceScale(float riderDistance) {
            if (riderDistance < 0) {
                return 0;
            } else if (riderDistance < 10) {
                return 0.1f * riderDistance;
            } else if (riderDistance < ARObject.MaxDistanceVisibilityModels) {
                return 0.1f * riderDistance * VTMath.Lerp(10, 1f, ARObject.MaxDistanceVisibilityModels, 0.5f, riderDistance);
            } else if (riderDistance < MaximumVisibilityDistance) {
                return 0.1f * riderDistance * VTMath.Lerp(ARObject.MaxDistanceVisibilityModels, 0.5f, MaximumVisibilityDistance, 0.1f, riderDistance);
            } else {
                return 0f;
            }
        }

        /// <summary>
        /// Alpha is given the points (MaximumVisibilityDistance - 5, 1) and
        /// (MaximumVisibilityDistance, 0) and clamped to 0..1.
        /// </summary>
        private float GetNameViewAlpha(float riderDistance) {
            var alpha = VTMath.Lerp(MaximumVisibilityDistance - 5, 1f, MaximumVisibilityDistance, 0f, riderDistance);
            return Mathf.Clamp01(alpha);
        }

        /// <summary>
        /// Alpha is given the points (25, 1) and (MaxValueViewVisibleDistance, 0) and clamped to
        /// 0..1.
        /// </summary>
        private float GetValueViewAlpha(float riderDistance) {
            var alpha = VTMath.Lerp(25, 1f, MaxValueViewVisibleDistance, 0f, riderDistance);
            return Mathf.Clamp01(alpha);
        }

        /// <summary>
        /// Re-reads overtaking distance, live-segment and rider-label settings; a panorama is
        /// hidden only when AllowPanorama turns off.
        /// </summary>
        public void Handle(UserSettingsChangedMessage message) {
            var userSettings = userManager.GetSettings();
            OvertakingThreshold = (float)userSettings.GetOvertakingDistance(sportProfile);
            LiveSegmentsEnabled = userSettings.LiveSegmentsEnabled;
            RiderLabelsEnabled = userSettings.AreRiderLabelsEnabled();
            if (AllowPanorama != userSettings.AllowPanorama) {
                AllowPanorama = userSettings.AllowPanorama;
                if (!AllowPanorama) {
                    HidePanorama();
                }
            }
        }

        /// <summary>
        /// Per-frame candidate for display. Lane is -1 for a rider that already has an object,
        /// whose own lane is kept, and float.MaxValue marks removal in RemoveRidersOutside.
        /// DeltaDistance is measured from the camera distance.
        /// </summary>
        private class VisibleRiderItem {
            public IRouteRider Rider;
            public float ModelDistance;
            public float DeltaDistance;
            public bool ShowModel;
            public float Lane;
        }
    }
}
