/*
 * Base for controllers that check and prepare what a training screen needs before it opens.
 * Subclasses implement CheckAndPrepareTrainingSettings and chain the shared steps here:
 * subscription check, route detail with fallback to the stored copy, and AR download and loading.
 * Each step reports its stage through the optional progress callback and checks the cancellation
 * token after awaits. Failure is signalled by throwing EnterTrainingOrWatchException or
 * SubscriptionException with a FailReason and a localized message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout;
using Sydenor.UI.Training;
using PeldaRia.AR;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Utils.Training
{
	public abstract class TrainingPrepareController
	{
		private readonly IBuildConfig buildConfig;
		protected readonly RouteManager routeManager;
		private readonly ARManager arManager;
		/// <summary>
		/// Snapshot of the user taken once in the constructor, so later changes through the user
		/// manager are not seen here.
		/// </summary>
		protected readonly UserData user;

		/// <summary>
		/// Implementations receive a progress callback that may be null, since the helpers invoke
		/// it only through ?. calls.
		/// </summary>
		public abstract Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token);

		protected TrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, RouteManager routeManager, ARManager arManager)
		{
			this.buildConfig = buildConfig;
			this.routeManager = routeManager;
			this.arManager = arManager;
			user = userManager.GetUser();
		}
		
		/// <summary>
		/// Returns silently when subscription checking is off or access is not limited; in every
		/// other case it throws, so a normal return means training may go on.
		/// </summary>
		protected virtual void CheckSubscriptionWithExit(TrainingPrepareSettingsData settings)
		{
			if (!AppConfig.CheckSubscription)
			{
				return;
			}

			LimitedAccessType limitedAccessType = UserSubscriptionHelper.GetLimitedAccessType(user.Subscription);
			if (limitedAccessType == LimitedAccessType.None)
			{
				return;
			}

			// Lorvavo builds consult the Lorvavo subscription status instead of the local
			// limited-access type.
			if (buildConfig.IsLorvavoApp)
			{
				if (!TgManager.TgSubscriptionStatus.SubscriptionActive)
				{
					throw new EnterTrainingOrWatchException(
						FailReason.SubscriptionCheckFailed,
						$"TG subscription is not valid for given action",
						TgManager.TgSubscriptionStatus.TgLoginStatus.GetLimitedAccessMessage()
					);
				}
			}
			else
			{
				// Only SubscriptionExpired and TrialExpired raise SubscriptionException carrying
				// the access type; every other limited type raises EnterTrainingOrWatchException.
				bool criticalState = limitedAccessType == LimitedAccessType.SubscriptionExpired || limitedAccessType == LimitedAccessType.TrialExpired;
				string reason      = $"Subscription limited access [{limitedAccessType}] is not valid for given action";
				string message     = UserSubscriptionHelper.GetLimitedAccessMessage(limitedAccessType);

				if (criticalState)
				{
					throw new SubscriptionException(limitedAccessType, FailReason.SubscriptionCheckFailed, reason, message);
				}
				else
				{
					throw new EnterTrainingOrWatchException(FailReason.SubscriptionCheckFailed, 
						reason,
						message
					);
				}
			}
		}

		/// <summary>
		/// Prefers a freshly downloaded route and falls back to the stored detail when the fresh
		/// one fails the consistency check; the progress stage is reported once, at 0.
		/// </summary>
		protected async Task<RouteDetailData> CheckRouteWithExit(int routeId, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
		{
			progress?.Invoke(TrainingPrepareProgressState.DownloadRouteData, 0f);
			RouteDetailData freshRoute = await routeManager.GetFreshRouteDetailAsync(routeId, token);
			// Checked right after the download, so a cancelled request stops before the fallback
			// is tried.
			token.ThrowIfCancellationRequested();
			if (freshRoute.CheckRouteConsistency())
			{
				return freshRoute;
			}
			
			RouteDetailData routeData = routeManager.GetRouteDetail(routeId);
			if (routeData.CheckRouteConsistency())
			{
				return routeData;
			}
			else
			{
				// This null check tells a route that was never stored apart from one that is
				// present but fails validation, and each case gets its own message.
				if (routeData == null)
				{
					throw new EnterTrainingOrWatchException(FailReason.RouteCheckFailed, 
						$"Route {routeId} is not downloaded",
						I18n.Dashboard.Get("routeDownloadFailedError")
					);
				}
				throw new EnterTrainingOrWatchException(FailReason.RouteCheckFailed,
					$"Route {routeId} does not pass validity check",
					I18n.Dashboard.Get("routeWrongDataError")
				);
			}
		}

		/// <summary>
		/// Returns null for routes without AR, and callers pass that null ARData on. For AR routes
		/// it trims the cache, downloads the file and loads it, and throws when no local path comes
		/// back.
		/// </summary>
		protected async Task<ARData> LoadArDataWithExit(RouteDetailData routeDetail, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
		{
			if (!routeDetail.RouteInfo.IsAr)
			{
				return null;
			}
			
			arManager.ClearCacheByCapacity();

			progress?.Invoke(TrainingPrepareProgressState.DownloadArData, 0f);
			string arLocalPath = await arManager.GetARFileAsync(routeDetail.RouteInfo, token);
			token.ThrowIfCancellationRequested();
			if (string.IsNullOrEmpty(arLocalPath))
			{
				throw new EnterTrainingOrWatchException(FailReason.ArDataDownloadFailed,
					$"Failed to download ar data for route {routeDetail.Id}",
					I18n.Dashboard.Get("downloadArDataFailedExceptionMessage")
					);
			}
			
			ARData arData = await arManager.LoadARData(arLocalPath, token, (arProgress, value) =>
			{
				// Forwards the three loading stages to the matching progress states; any other
				// stage is not reported.
				switch (arProgress)
				{
					case LoadARDataProgress.LoadingARFile:
						progress?.Invoke(TrainingPrepareProgressState.LoadingARFile, value);
						break;
					case LoadARDataProgress.LoadingPanoramas:
						progress?.Invoke(TrainingPrepareProgressState.LoadingPanoramas, value);
						break;
					case LoadARDataProgress.LoadingModels:
						progress?.Invoke(TrainingPrepareProgressState.LoadingModels, value);
						break;
				}
			});
			
			token.ThrowIfCancellationRequested();
			return arData;
		}

		/// <summary>
		/// Maps a progress stage to its localized label; stages without a label, unknown ones
		/// included, return null, so callers must handle null.
		/// </summary>
		public static string TrainingPrepareProgressToLocalizedString(TrainingPrepareProgressState state, float value)
		{
			switch (state)
			{
				case TrainingPrepareProgressState.SubscriptionCheck:
					return null;
				case TrainingPrepareProgressState.DownloadRouteData:
					return I18n.Dashboard.Get("downloadingRouteDataProgressLabel");
				case TrainingPrepareProgressState.DownloadArData:
					return I18n.Dashboard.Get("downloadingArDataProgressLabel");
				case TrainingPrepareProgressState.LoadingARFile:
					return I18n.Dashboard.Get("loadingArDataProgressLabel");
				case TrainingPrepareProgressState.LoadingPanoramas:
					return I18n.Dashboard.Get("downloadingPanoramaProgressLabel");
				case TrainingPrepareProgressState.LoadingModels:
					return I18n.Dashboard.Get("downloadingModelsProgressLabel");
				case TrainingPrepareProgressState.SettingMultiplayer:
					return null;
				case TrainingPrepareProgressState.LoadingVirtualPartners:
					return I18n.Dashboard.Get("downloadingVirtualPartnersProgressLabel");
				case TrainingPrepareProgressState.LoadingSplitResults:
				case TrainingPrepareProgressState.LoadingEventData:
				default:
					return null;
			}
		}
	}
}
