/*
 * Acts as the root UI component. It pulls app services from the IoC container, builds the child UI
 * hierarchy and picks the first screen to show: login, GDPR, a mandatory-data wait, or the
 * dashboard with an optional welcome or segmentation screen on top. Awake resolves services and
 * subscribes to the event aggregator. Start then creates the child controllers and navigates using
 * the user stored by SetLoggedUser, so that call has to come before Start to bypass login.
 * Aggregator messages drive logout, graphics and canvas changes. Pending deep links are polled
 * every frame and handled according to the screen on top of the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caliburn.Micro;
using Editor.Sydenor.Build.Braze;
using PeldaRia;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.Util;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Basic;
using Sydenor.Backend.Common.Messages;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Login;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using Sydenor.Translation;
using Sydenor.UI.Braze;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Sydenor.UI.DebugBar;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Login;
using Sydenor.UI.Login.Segmentation;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Map;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sounds;
using Sydenor.UI.Training;
using Sydenor.UI.Update;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.Training;
using Sydenor.Utils;
using Sydenor.Utils.LorvaVo;
using UnityEngine;
using UnityEngine.Analytics;
using Screen = UnityEngine.Screen;

namespace Sydenor.UI
{
	/// <summary>
	/// The message handlers below are explicit interface implementations, and they run because
	/// Awake subscribes this instance to the aggregator. Each one reacts on the UI thread and
	/// mostly funnels into Logout, UpdateGraphicsQuality or UpdateUIScale.
	/// </summary>
	public class UIController : MonoBehaviourWithLog,
		IHandle<ApiForceLogoutMessage>,
		IHandle<GraphicsQualityChangedMessage>,
		IHandle<VideoQualityChangedMessage>,
		IHandle<UIScaleChangedMessage>,
		IHandle<UpdateAvailableMessage>,
		IHandle<UpdateRequiredMessage>,
		IHandle<ServerTimeSynchronizedMessage>,
		IHandle<ScreenAppearedMessage>,
		IHandle<MonitoringLogoutMessage>,
		IHandle<SelectedLanguageChangedMessage>,
		IHandle<UserManagerDataClearedMessage>
	{
		public IBuildConfig BuildConfig { get; private set; }

		#region Components

		private IEventAggregator messenger;
		private ILoginManager loginManager;
		private AppSettingsManager appSettingsManager;
		private RouteVideoManager routeVideoManager;
		private ILoggingManager loggingManager;
		private RefreshManager refreshManager;
		private TgManager tgManager;
		private UserContainer userContainer;
		private FeatureManager featureManager;
		private ILowMemoryEventDataCollector lowMemoryEventDataCollector;
		private DeepLinkProcessor deepLinkProcessor;
		private AppVersionManager updater;
		/// <summary>
		/// Holds the video ids returned when tvOS pauses downloads, so they can be resumed later.
		/// It is null whenever there is nothing waiting to be resumed.
		/// </summary>
		private List<int> pausedVideoDownloads;
		private BrazeController brazeController;
		private ScreensController screensController;
		private MyCanvasScaler canvasScaler;
		private FlashMessagesController flashMessagesController;
		private WorkoutFlashMessagesController workoutFlashMessagesController;
		private PlatformMethods platformMethods;
		/// <summary>
		/// Only Start reads this field. If it is still null at that point, startup shows the login
		/// or GDPR screen.
		/// </summary>
		private LoggedUserInfo user;

		/// <summary>
		/// These flags are copied from AppConfig once. The screens they force reset them to false,
		/// so the forced wait screen or segmentation screen appears once and later navigations
		/// follow the real data.
		/// </summary>
		private static bool forceShowOnBoarding = AppConfig.ForceShowOnBoarding;
		private static bool forceShowMandatoryLoading = AppConfig.ForceShowMandatoryLoading;
		#endregion

		private void Awake()
		{
			// Services are resolved here in Awake so they already exist when aggregator messages
			// arrive and when Start runs.
			loginManager = IoC.Get<ILoginManager>();
			appSettingsManager = IoC.Get<AppSettingsManager>();
			routeVideoManager = IoC.Get<RouteVideoManager>();
			messenger = IoC.Get<IEventAggregator>();
			updater = IoC.Get<AppVersionManager>();
			loggingManager = IoC.Get<ILoggingManager>();
			refreshManager = IoC.Get<RefreshManager>();
			tgManager = IoC.Get<TgManager>();
			userContainer = IoC.Get<UserContainer>();
			featureManager = IoC.Get<FeatureManager>();
			BuildConfig = IoC.Get<IBuildConfig>();
			deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
			platformMethods = IoC.Get<PlatformMethods>();
			lowMemoryEventDataCollector = new BasicLowMemoryEventDataCollector(IoC.Get<IAnalyticEventManager>());

			IoC.Get<IAnalyticEventManager>().CreateAppStartEvent().SendAsync();

			// Handlers are dispatched on the UI thread. OnDestroy removes this subscription again.
			messenger.SubscribeBeginOnUIThread(this);
			deepLinkProcessor.ExternalDeepLinkReceived += DeepLinkProcessorOnExternalDeepLinkReceived;

			// When AppConfig gives no editor platform type, the existing value is kept.
			UIScreen.EditorPlatformType = AppConfig.EditorPlatformType ?? UIScreen.EditorPlatformType;

			InitLowMemory();
			InitEditorQualityAndFps();
		}

		private void Start()
		{
			refreshManager.Start();
			LogSomeInfo();

			// Stops the device from dimming or sleeping while the app runs, including during long
			// workouts.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// The scaler must sit on this same GameObject. UpdateUIScale and the ScreenAppeared
			// handler use it without a null check.
			canvasScaler = GetComponent<MyCanvasScaler>();

			// Every Show method pushes onto screensController, so it must exist before
			// NavigateToStartupScreen runs at the end of Start.
			screensController = AddController<ScreensController>("Screens");
			flashMessagesController = AddController<FlashMessagesController>("FlashMessages");

			workoutFlashMessagesController = AddController<WorkoutFlashMessagesController>("WorkoutFlashMessages");

			if (AppConfig.ShowDebugBar)
				AddController<DebugBarController>("DebugBar");

			// The nested initializer sets transform.parent, which parents the Sounds object under
			// this controller just like AddController does.
			new GameObject("Sounds")
			{
				transform =
				{
					parent = transform
				}
			}.AddComponent<SoundsController>();

            // Unlike the other children, Map is not parented to this transform, and it is placed
            // on layer 8.
            var mapGo = new GameObject("Map");
            mapGo.AddComponent<RouteMapController>();
            mapGo.layer = 8;

			if (BuildConfig.IsLorvavoApp && TgManager.IsB2B())
			{
				new GameObject("TgInactivityChecker")
				{
					transform = {parent = transform}
				}.AddComponent<TgInactivityChecker>();
			}

			Fonts.InitFallbackFonts();

			// Navigation comes last because the screen, flash message and sound controllers it
			// relies on are created above.
			NavigateToStartupScreen(user);
		}

		private void OnDestroy()
		{
			// Unsubscribing keeps the aggregator from calling handlers on a destroyed component.
			messenger.Unsubscribe(this);

			// These shared model views are destroyed immediately so no instances outlive this
			// controller.
			RenderedRiderModelView.DestroySharedInstanceImmediate();
			RenderedRunnerModelView.DestroySharedInstanceImmediate();
		}

		private void OnApplicationPause(bool pause)
		{
			// The pause state is published synchronously, and only then does the tvOS-only
			// download handling run.
			messenger.PublishOnCurrentThread(new ApplicationPausedMessage(pause));
			OnApplicationPauseTvOs(pause);
		}
		
		/// <summary>
		/// Setting the user only changes what Start shows. To navigate after Start, call
		/// NavigateToStartupScreen directly.
		/// </summary>
		public void SetLoggedUser(LoggedUserInfo user)
		{
			this.user = user;
		}

		public void NavigateToStartupScreen(LoggedUserInfo info)
		{
			// Braze is set up before any screen is chosen. With a null user it creates nothing.
			TryInitBrazeController(info);

			if (BuildConfig.IsLorvavoApp)
			{
				NavigateStartupScreenLorvavo(info);
			}
			else
			{
				NavigateStartupScreenRegular(info);
			}
		}

		/// <summary>
		/// The order matters. The Braze controller is destroyed and nulled because
		/// TryInitBrazeController never replaces an existing one, and then navigation with null
		/// lands on login (regular build) or GDPR (Lorvavo build).
		/// </summary>
		public void Logout()
		{
			loginManager.Logout();

			if (brazeController != null)
			{
				brazeController.Destroy();
				brazeController = null;
			}

			NavigateToStartupScreen(null);
		}

		#region Navigations

		private void NavigateStartupScreenLorvavo(LoggedUserInfo userInfo)
		{
			// Lorvavo builds go to the GDPR screen whenever the app may not start or no user is
			// signed in.
			if (!TgManager.CanStartApp() || userInfo == null)
			{
				ShowLorvavoGdprScreen();
			}
			else
			{
				// Screens are held back until the user container reports that mandatory data is
				// ready, unless a forced wait is still pending.
				if (!userContainer.MandatoryDataReady || forceShowMandatoryLoading)
				{
					ShowMandatoryDataWaiting(userInfo);
				}
				else
				{
					ShowDashboard();
				}
			}
		}

		private void NavigateStartupScreenRegular(LoggedUserInfo userInfo)
		{
			if (userInfo == null)
			{
				ShowLogin();
			}
			else
			{
				if (!userContainer.MandatoryDataReady || forceShowMandatoryLoading)
				{
					ShowMandatoryDataWaiting(userInfo);
				}
				else
				{
                    // The dashboard is always placed first. For example, a user with AccountSet
                    // false gets the welcome screen pushed on top. A user with the account set but
                    // onboarding not done gets segmentation on top. The welcome check wins when
                    // both apply.
                    ShowDashboard();

					if (!userInfo.Data.AccountSet)
						ShowWelcomeScreen();
	                else if (!userInfo.OnBoardingDone || forceShowOnBoarding)
		                ShowOnBoardingSegmentation();
				}
			}
		}

		/// <summary>
		/// The forced flag is cleared up front, so a forced wait happens only once. The callback
		/// runs the full startup navigation again. On failure it passes a null user, which falls
		/// back to login or GDPR. On success, if the data is still not ready, the wait screen is
		/// shown again.
		/// </summary>
		private void ShowMandatoryDataWaiting(LoggedUserInfo userInfo)
		{
			forceShowMandatoryLoading = false;

			var screen = UIScreen.CreateScreen<MandatoryDataWaitingScreen, MandatoryDataWaitingScreenWithNavigation, MandatoryDataWaitingScreen, MandatoryDataWaitingScreenWithNavigation>();
			screen.ScreenController.MandatoryDataRetrieved = success =>
			{
				NavigateToStartupScreen(success ? userInfo : null);
			};

			screensController.Push(screen);
		}

		private void ShowLorvavoGdprScreen()
		{
			var screen = UIRect.Create<GdprScreenLorvavo>();
			screensController.Push(screen);
		}

		/// <summary>
		/// Without force, the stack is popped to its bottom screen. If that screen is already a
		/// dashboard it is reused, and only an asset unload is scheduled. With force, reuse is
		/// skipped and the stack is always rebuilt with a new dashboard.
		/// </summary>
		private void ShowDashboard(bool force = false)
		{
			if (!force)
			{
				screensController.PopToFirst();

				if (screensController.Top is DashboardScreenBase)
				{
					StartCoroutine(UnloadUnusedAssetsInNextFrame());
					return;
				}
			}

			var screen = UIScreen.CreateScreen<DashboardScreenBase, DashboardScreenDesktop, DashboardScreenMobile, DashboardScreenAppleTv>();
			// The dashboard switches the window to full screen, while login (below) switches it
			// out of full screen.
			ShowStartUpScreen(screen, true);
		}

		/// <summary>
		/// This is public and is also passed as the action of the update-available flash message.
		/// </summary>
		public void ShowUpdateScreen()
		{
			updater.UpdateApp();
			var screen = UIRect.Create<UpdateScreen>();
			screensController.Push(screen);
		}

		private void ShowLogin()
		{
			LoginScreenBase screen;
			// Android swaps the second type argument, the desktop slot, for the no-navigation
			// login variant. The other slots stay the same.
			if (BuildConfig.IsAndroid)
			{
				screen = UIScreen.CreateScreen<LoginScreenBase, 
					LoginScreenDesktopNoNavigation, 
					LoginScreenMobile,
					LoginScreenAppleTv>();
			}
			else
			{
				screen = UIScreen.CreateScreen<LoginScreenBase,
					LoginScreenDesktop,
					LoginScreenMobile,
					LoginScreenAppleTv>();
			}
			ShowStartUpScreen(screen, false);
		}

		private void ShowWelcomeScreen()
		{
			var screen = UIScreen.CreateScreen<WelcomeScreenBase, WelcomeScreenDesktop, WelcomeScreenMobile, WelcomeScreenAppleTV>();
			screensController.Push(screen);
		}

		private void ShowOnBoardingSegmentation()
		{
			forceShowOnBoarding = false;
			// The desktop segmentation screen also fills the fourth slot, where other screens use
			// an Apple TV variant.
			var screen = UIScreen.CreateScreen<SegmentationScreenBase, SegmentationScreenDesktop, SegmentationScreenMobile, SegmentationScreenDesktop>();
			screensController.Push(screen);
		}

		private void ShowStartUpScreen(UIScreen screen, bool isFullScreen)
		{
			// The whole stack is cleared. Unloading is deferred by one frame so that objects
			// released by the clear can be collected before Resources.UnloadUnusedAssets runs.
			screensController.Clear();
			StartCoroutine(UnloadUnusedAssetsInNextFrame());
			screensController.Push(screen);
			SetFullScreen(isFullScreen);
		}

		#endregion

		private void InitLowMemory()
		{
			// The low-memory hook is only registered in the editor and on Android, iOS and tvOS.
			// When it fires, it sends an analytics event with the collected data and then frees
			// unused assets.
			if (BuildConfig.IsEditor || BuildConfig.IsAndroid || BuildConfig.IsIOs || BuildConfig.IsTvOs)
			{
				Application.lowMemory += () =>
				{
					lowMemoryEventDataCollector.WithCollectedData().SendAsync();

					Resources.UnloadUnusedAssets();
				};
			}
		}

		private void TryInitBrazeController(LoggedUserInfo userInfo)
		{
			// Braze is created only for a non-Lorvavo build with the feature flag, a non-empty
			// FirebaseUId and no existing controller. Otherwise it just reports when the existing
			// controller belongs to another user.
			if (string.IsNullOrEmpty(userInfo?.Data?.FirebaseUId) || BuildConfig.IsLorvavoApp ||
			    !featureManager.Contains(FeatureFlag.BrazeIntegration) || brazeController != null)
			{
				if (brazeController != null)
				{
					if (!brazeController.BrazeUserId.Equals(userInfo?.Data?.FirebaseUId))
					{
						log.Error("There is already created BrazeController, " +
						          "but it's Braze user id does not match Braze user id of currently logged user.");
					}
				}
			}
			else
			{
				// Reaching this branch guarantees a non-empty FirebaseUId, so userInfo.Data is
				// non-null here. The controller is created as a child of this transform.
				brazeController = BrazeController.CreateBrazeController(transform);
				BrazeConfig brazeConfig = AppConfig.BrazeConfig;
				var brazeSdkSettingsData = new BrazeSdkSettingsData
				{
					ApiKey = brazeConfig.ApiKey,
					SdkEndpoint = brazeConfig.SdkEndpoint,
					Localization = I18n.Instance.Lang,
					MinTriggerInterval = brazeConfig.MinTriggerInterval,
					EnableLogging = brazeConfig.EnableLogging
				};
				brazeController.Initialize(brazeSdkSettingsData, userInfo.Data.FirebaseUId);
			}
		}

		private static void InitEditorQualityAndFps()
		{
		}

		private void LayoutWorkoutFlashMessages()
		{
			if (workoutFlashMessagesController != null)
				workoutFlashMessagesController.SetPositionAndLayout();
		}

		/// <summary>
		/// Logging is skipped in the editor. Any exception is swallowed so that diagnostic logging
		/// cannot interrupt Start.
		/// </summary>
		private void LogSomeInfo()
		{
			if (BuildConfig.IsEditor)
				return;

			try
			{
				var format = Units.FormatMemory(FilesystemUtils.GetFreeSpace(AppConfig.DataDir, 0));

				log.Info($"Available disk space data dir ({AppConfig.DataDir}): {format}");

				format = Units.FormatMemory(FilesystemUtils.GetFreeSpace(AppConfig.LargeDataDir, 0));

				log.Info($"Available disk space large data dir ({AppConfig.LargeDataDir}): {format}");

				log.Info(
					// ReSharper disable ComplexConditionExpression
					$"VRAM: {SystemInfo.graphicsMemorySize}, " +
					// ReSharper restore ComplexConditionExpression
					$"CPUs: {SystemInfo.processorCount}, " +
					$"shaderLevel: {SystemInfo.graphicsShaderLevel}");

				var fillrate = GraphicsQuality.GetEstimatedPixelFillrate();

				log.Info($"Estimated pixel fillrate: {fillrate}");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Creates a child with unit scale. Its RectTransform is anchored from (0,0) to (1,1) with
		/// zero size delta and position, so it stretches to fill the parent exactly.
		/// </summary>
		private T AddController<T>(string name) where T : Component
		{
			var go = new GameObject(name)
			{
				transform =
				{
					parent = transform,
					localScale = Vector3.one
				}
			};

			var rectTransform = go.AddComponent<RectTransform>();
			rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
			rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			rectTransform.anchorMax = new Vector2(1f, 1f);
			rectTransform.sizeDelta = new Vector2(0.0f, 0.0f);

			return go.AddComponent<T>();
		}

		/// <summary>
		/// The fullScreen flag is applied twice: once directly, and again through
		/// Screen.SetResolution in UpdateGraphicsQuality.
		/// </summary>
		private void SetFullScreen(bool fullScreen)
		{
			Screen.fullScreen = fullScreen;
			UpdateGraphicsQuality(fullScreen);
		}

		private void UpdateGraphicsQuality(bool fullScreen)
		{
			var settings = appSettingsManager.Load();
			var level = settings.GraphicsQuality;
			// A stored level of -1 means the setting was never chosen. It becomes 1 and is saved,
			// so the next load reads 1 directly.
			if (level == -1)
			{
				level = 1;
				appSettingsManager.Save(s =>
				{
					s.GraphicsQuality = level;
				});
			}

			QualitySettings.SetQualityLevel(level, true);

			// Only levels 0 to 2 get a GraphicQuality metadata label. Any other level sets no
			// label.
			switch (level)
			{
				case 0:
					loggingManager.SetUserMetadata("GraphicQuality", "low");
					break;
				case 1:
					loggingManager.SetUserMetadata("GraphicQuality", "normal");
					break;
				case 2:
					loggingManager.SetUserMetadata("GraphicQuality", "high");
					break;
			}

			loggingManager.SetUserMetadata("PreferredQuality", settings.VideoQuality.ToString());

			// iOS and Lorvavo builds always turn shadows off. tvOS gets the level-1 shadow settings
			// even at other levels. Level 0 elsewhere keeps the shadow settings of the chosen
			// quality level.
			if (BuildConfig.IsIOs || BuildConfig.IsLorvavoApp)
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
			else if (level == 1 || BuildConfig.IsTvOs)
			{
				QualitySettings.shadowDistance = 40f;
				QualitySettings.shadowResolution = ShadowResolution.High;
				QualitySettings.shadowCascades = 2;
			}
			else if (level == 2)
			{
				QualitySettings.shadowDistance = 60f;
				QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
				QualitySettings.shadowCascades = 4;
			}

			// The window resolution follows the quality level, and full-screen mode is applied
			// together with it.
			var resolution = GraphicsQuality.GetScreenResolution(level);
			Screen.SetResolution(resolution.x, resolution.y, fullScreen);
		}

		/// <summary>
		/// Only applies when the top screen is a BaseScreen. The reference height depends on
		/// orientation and is divided by the screen's scale, with a scale of 0 treated as 1. For
		/// example, a ScreenScale of 2 halves the reference height, so with height matching the UI
		/// is drawn twice as large.
		/// </summary>
		private void UpdateUIScale()
		{
			var controller = screensController.Top as BaseScreen;
			if (controller == null)
				return;

			var size = canvasScaler.referenceResolution;
			var height = controller.Orientation == ScreenOrientation.Portrait
				? UIUtils.PortraitHeight
				: UIUtils.DefaultHeight;

			size.y = height / (controller.ScreenScale == 0 ? 1 : controller.ScreenScale);
			canvasScaler.referenceResolution = size;
		}

		#region Handlers

		void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
		{
			var settings = appSettingsManager.Load();
			loggingManager.SetUserMetadata("PreferredQuality", settings.VideoQuality.ToString());

		}

		/// <summary>
		/// An invalid client is logged out whatever user the message names. A regular API logout is
		/// ignored unless it targets the currently logged user. Both cases drop remember-me, log
		/// out, and show an error for 6 seconds.
		/// </summary>
		void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message)
		{
			if (message.InvalidClient)
			{
				Analytics.CustomEvent("NotSupportedClient");

				loginManager.RemoveRememberMe(message.UserId);
				
				Logout();
				FlashMessageFactory.CreateError(I18n.Other.Get("loginInvalidAppVersion"), FlashMessageLocation.Bottom, 6).Show();
			}
			else
			{
				Analytics.CustomEvent("ApiLogout");

				if (loginManager.LoggedUserId != message.UserId)
					return;

				loginManager.RemoveRememberMe(message.UserId);

				Logout();
				FlashMessageFactory.CreateError(I18n.Other.Get("apiForceLogout"), FlashMessageLocation.Bottom, 6).Show();
			}
		}

		/// <summary>
		/// The monitoring logout only acts when a user is logged in.
		/// </summary>
		void IHandle<MonitoringLogoutMessage>.Handle(MonitoringLogoutMessage message)
		{
			if (loginManager.IsLogged)
			{
				Logout();
			}
		}

		void IHandle<GraphicsQualityChangedMessage>.Handle(GraphicsQualityChangedMessage message)
		{
			UpdateGraphicsQuality(Screen.fullScreen);
		}

		void IHandle<UIScaleChangedMessage>.Handle(UIScaleChangedMessage message)
		{
			UpdateUIScale();
		}

		/// <summary>
		/// Update prompts appear only on macOS and Windows, and never on top of a training screen.
		/// </summary>
		void IHandle<UpdateAvailableMessage>.Handle(UpdateAvailableMessage message)
		{
			if (BuildConfig.IsOsx || BuildConfig.IsWin)
			{
				if (!(screensController.Top is BaseTrainingScreen))
				{
					FlashMessageFactory.CreateUpdateAvailableMessage(ShowUpdateScreen, message.UpdateInfo).Show();
				}
			}
		}

		void IHandle<UpdateRequiredMessage>.Handle(UpdateRequiredMessage message)
		{
			Logout();
		}

		void IHandle<ServerTimeSynchronizedMessage>.Handle(ServerTimeSynchronizedMessage message)
		{
			// The threshold works on the absolute offset in either direction. An offset of -56
			// minutes shows the warning, while exactly 55 minutes does not.
			if (Math.Abs(message.Offset.TotalMinutes) > 55)
			{
				FlashMessageFactory
					.CreateWarning(I18n.Other.Get("netMultiplayerIncorrectTime"), FlashMessageLocation.Bottom, 6)
					.Show();
			}
		}
		
		/// <summary>
		/// Workout screens hide the regular flash messages and use a 1600x900 (mobile) or 1920x1080
		/// reference that matches width. Other screens hide workout messages, use 1024x768 matching
		/// height, and then apply the screen's scale. Assets are unloaded only when a screen
		/// appears because the one above it was removed, not when it is pushed.
		/// </summary>
		void IHandle<ScreenAppearedMessage>.Handle(ScreenAppearedMessage message)
		{
			if (message.Screen is BaseWorkoutScreen || message.Screen is WorkoutTrainingScreenBase)
			{
				flashMessagesController.HideAllMessagesWithoutDelay();

				if (UIScreenUtil.Platform() == PlatformType.Mobile)
				{
					canvasScaler.referenceResolution = new Vector2(1600, 900);
				}
				else
				{
					canvasScaler.referenceResolution = new Vector2(1920, 1080);
				}

				canvasScaler.matchWidthOrHeight = 0f;
			}
			else
			{
				workoutFlashMessagesController.HideAllMessagesWithoutDelay();

				canvasScaler.referenceResolution = new Vector2(1024, 768);
				canvasScaler.matchWidthOrHeight = 1;

				UpdateUIScale();
			}

			canvasScaler.ForceUpdate();
			LayoutWorkoutFlashMessages();

			if (!message.Pushed)
			{
				Resources.UnloadUnusedAssets();
			}
		}

		/// <summary>
		/// Yielding null waits exactly one frame before unloading.
		/// </summary>
		private IEnumerator UnloadUnusedAssetsInNextFrame()
		{
			yield return null;
			Resources.UnloadUnusedAssets();
		}

		#endregion

		/// <summary>
		/// The deep link is polled every frame while logged in. It stays pending until
		/// ProcessPendingDeepLinkForScreen either handles it or discards it.
		/// </summary>
		private void Update()
		{
			if (loginManager.IsLogged && deepLinkProcessor.HasPendingDeepLink)
			{
				ProcessPendingDeepLinkForScreen();
			}
		}

		/// <summary>
		/// If no user is logged in, the app only brings its window forward. The link stays pending,
		/// and Update picks it up after login.
		/// </summary>
		private void DeepLinkProcessorOnExternalDeepLinkReceived(Uri deepLink)
		{
			if (!loginManager.IsLogged)
			{
				platformMethods?.BringAppWindowToFront();
			}
			else
			{
				ProcessPendingDeepLinkForScreen();
			}
		}

		/// <summary>
		/// On resume, each previously paused download is restarted without awaiting the result, and
		/// the list is then cleared so a later resume cannot restart them again.
		/// </summary>
		private void OnApplicationPauseTvOs(bool pause)
		{
			if (!BuildConfig.IsTvOs)
				return;

			if (pause)
			{
				// pauses all downloads on tvOS due high memory consumption
				pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
			}
			else
			{
				if (pausedVideoDownloads != null)
				{
					foreach (var videoId in pausedVideoDownloads)
					{
						// resumes previously aborted video downloads
						// ReSharper disable once UnusedVariable
						var unused = routeVideoManager.ResumeVideoDownloadAsync(videoId);
					}

					pausedVideoDownloads = null;
				}
			}
		}

		/// <summary>
		/// Only the dashboard processes links. Login and the mandatory-data wait keep the link
		/// pending, and the listed flow and training screens discard it. Any other screen pops the
		/// stack to its bottom screen, and the link stays pending so the next Update runs this
		/// decision again there.
		/// </summary>
		private void ProcessPendingDeepLinkForScreen()
		{
			ScreenController ctrl = screensController.Top.GetController();

			if (ctrl is DashboardScreenController)
			{
				if (deepLinkProcessor.ProcessPendingDeepLink())
				{
					platformMethods?.BringAppWindowToFront();
				}
				deepLinkProcessor.DiscardPendingDeepLink();
			}
			else if (ctrl is MandatoryDataWaitingScreenController || ctrl is LoginScreenController)
			{
				return; // keep pending DL till after mandatory data are loaded
			}
			else if (ctrl is WelcomeScreenController ||
				ctrl is EditUserProfileScreenController ||
				ctrl is SegmentationScreenController ||
				ctrl is DeviceAutomaticConnectionScreenController ||
				ctrl is TrainingScreenController ||
				ctrl is WorkoutTrainingScreenController)
			{
				deepLinkProcessor.DiscardPendingDeepLink();
			}
			else
			{
				screensController.PopToFirst();
			}
		}

		void IHandle<SelectedLanguageChangedMessage>.Handle(SelectedLanguageChangedMessage message)
		{
			// A language change always rebuilds the dashboard and clears the stack through
			// ShowStartUpScreen.
			ShowDashboard(force: true);
		}

		void IHandle<UserManagerDataClearedMessage>.Handle(UserManagerDataClearedMessage managerDataClearedMessage)
		{
			Logout();
		}
	}
}
