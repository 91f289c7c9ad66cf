using System;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.AR;
using Sydenor.Backend.Career;
using Sydenor.Backend.Login;
using Sydenor.Backend.Route;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.Profiling;

namespace Sydenor.UI.DebugBar
{
	/// <summary>
	/// Root of the debug bar that UIController adds over the screens when AppConfig.ShowDebugBar is
	/// set. It keeps the bar stretched over the top edge, refreshes the status labels once a
	/// second, flashes the low-memory warning on Application.lowMemory and shows the career +/-
	/// buttons only while a career detail screen is on top.
	/// </summary>
	public class DebugBarController : ViewController, IHandle<ScreenAppearedMessage>
	{
		private const float RefreshInterval = 1f;

		private DebugBarView view;
		private ILoginManager loginManager;
		private AppSettingsManager appSettingsManager;
		private float lastRefresh = float.MinValue;
		private int framesSinceRefresh;

		protected override void Awake()
		{
			base.Awake();
			loginManager = IoC.Get<ILoginManager>();
			appSettingsManager = IoC.Get<AppSettingsManager>();
			view = UIRect.Create<DebugBarView>(transform, "debugBarView");
			view.CacheButtonClicked = OnCacheButtonClicked;
			view.MemoryButtonClicked = OnMemoryButtonClicked;
			view.SimulateLmwButton = OnLowMemory;
			view.ShowCareerDetailScreenDebugViews(false);
			Application.lowMemory += OnLowMemory;
		}

		protected override void OnDestroy()
		{
			Application.lowMemory -= OnLowMemory;
			base.OnDestroy();
		}

		private void Update()
		{
			// The bar spans the width of this stretched object; its height is the view's own, as it
			// animates between the compact and the expanded size.
			if (view.Width != view.ParentSize.x)
				view.Width = view.ParentSize.x;

			framesSinceRefresh++;
			float now = Time.realtimeSinceStartup;
			if (now - lastRefresh < RefreshInterval)
				return;

			float elapsed = now - lastRefresh;
			view.SetFps(elapsed < RefreshInterval * 2 ? $"{Mathf.RoundToInt(framesSinceRefresh / elapsed)} fps" : string.Empty);
			var appSettings = appSettingsManager.Load();
			view.SetQuality($"Q{appSettings.GraphicsQuality} V{appSettings.VideoQuality}");
			view.SetRam(Units.FormatMemory(Profiler.GetTotalAllocatedMemoryLong()));
			lastRefresh = now;
			framesSinceRefresh = 0;
			RefreshUserInfo();
		}

		/// <summary>
		/// Career points and level, and whether the reality level differs from the default, are
		/// shown only for a signed-in user.
		/// </summary>
		private void RefreshUserInfo()
		{
			if (!loginManager.IsLogged)
			{
				view.SetCareerInfo(string.Empty);
				view.ShowRealityLevelModified(false);
				return;
			}

			var careerManager = IoC.Get<CareerManager>();
			var info = careerManager.GetCareerInfo();
			int levelIndex = -1;
			var level = info != null ? careerManager.GetCurrentLevel(out levelIndex) : null;
			view.SetCareerInfo(level != null ? $"Career: {info.SydenorPointsOverall} SP, level {levelIndex + 1}" : string.Empty);

			var settings = IoC.Get<IUserManager>().GetSettings();
			view.ShowRealityLevelModified(settings != null && settings.RealityLevel != UserSettingsData.DefaultRealityLevel);
		}

		/// <summary>
		/// Drops the app's cached data: the AR files and, for a signed-in user, the stored career,
		/// routes and workouts, so that their next reads load them from the API again.
		/// </summary>
		private void OnCacheButtonClicked()
		{
			IoC.Get<ARManager>().ClearCachedData();
			if (!loginManager.IsLogged)
				return;

			IoC.Get<CareerManager>().ClearCachedData();
			IoC.Get<RouteManager>().ClearCachedData();
			IoC.Get<WorkoutManager>().ClearCachedData();
		}

		private void OnMemoryButtonClicked()
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
			view.SetRam(Units.FormatMemory(Profiler.GetTotalAllocatedMemoryLong()));
		}

		private void OnLowMemory()
		{
			log.Warn("Low memory warning");
			view.ShowLowMemoryWarning();
		}

		/// <summary>
		/// Screens are named after their type (e.g. CareerDetailScreenDesktop), which tells the
		/// career detail screens of every platform apart.
		/// </summary>
		void IHandle<ScreenAppearedMessage>.Handle(ScreenAppearedMessage message)
		{
			view.ShowCareerDetailScreenDebugViews(message.Screen != null && message.Screen.name.StartsWith("CareerDetailScreen"));
		}
	}
}
