/*
 * Prepares spectator settings. It validates the event if there is one, makes the event's route the
 * one to load, fetches route and AR data, picks a multiplayer server, and builds spectator
 * settings with the route passed through CheckAndCreateMultiLapRoute. The caller's settings object
 * is modified in place.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.UI.Training;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Utils.Training
{
	public class WatchRouteTrainingPrepareController : BaseRouteTrainingPrepareController
	{
		public WatchRouteTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, RouteManager routeManager, ARManager arManager, EventManager eventManager) : base(buildConfig, userManager, routeManager, arManager, eventManager)
		{
		}

		public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, System.Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
		{
			// For watching, only the event status is checked; registration, late start and trainer
			// checks are off.
			settings.EventData = await CheckEventWithExit(settings, progress,
				checkRegisteredUser: false,
				checkLateStart: false,
				checkStatus: true,
				checkTrainer: false,
				token);
			// Without an event, the caller's RouteId is kept.
			if (settings.EventData != null)
			{
				settings.RouteId = settings.EventData.RouteId;
			}
			
			var routeData = await CheckRouteWithExit(settings.RouteId, progress, token);
			var arData = await LoadArDataWithExit(routeData, progress, token);

			var multiplayerServer = await GetWatchingMultiplayerServerWithExit(settings, progress, token);

			return TrainingScreenSettings.CreateSpectator(CheckAndCreateMultiLapRoute(routeData, settings.EventData), arData, multiplayerServer, settings.EventData);
		}

		/// <summary>
		/// Event sessions get their server through the event; free rides download server info by
		/// sport and route, and a null result throws MultiplayerServerCheckFailed.
		/// </summary>
		private async Task<MultiplayerServerInfo> GetWatchingMultiplayerServerWithExit(TrainingPrepareSettingsData settings, System.Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
		{
			progress?.Invoke(TrainingPrepareProgressState.SettingMultiplayer, 0f);

			if (settings.EventData != null)
			{
				// requesting multi server info from event data
				return await GetOnlineRaceMultiplayerServerWithExit(settings, token);
			}
			else
			{
				// downloading multiplayer server info
				var multiplayerServerinfo = await MultiplayerServerInfoDownloader.GetRoute(settings.Sport, settings.RouteId, token);
				// Cancellation is checked before the null test, so it surfaces as cancellation and
				// not as a server failure.
				token.ThrowIfCancellationRequested();
				if (multiplayerServerinfo == null)
				{
					throw new EnterTrainingOrWatchException(FailReason.MultiplayerServerCheckFailed,
						$"Downloading multiplayer server info failed for route :{settings.RouteId}",
						I18n.Dashboard.Get("multiplayerConnectionFailedErrorMessage")
						);
				}

				return multiplayerServerinfo;
			}
		}
	}
}
