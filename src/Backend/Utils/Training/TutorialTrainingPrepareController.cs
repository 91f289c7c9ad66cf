/*
 * Prepares a tutorial ride: it checks the subscription, then the route, then the route's AR data,
 * and builds tutorial screen settings from them.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.AR;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.UI.Training;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Utils.Training
{
	public class TutorialTrainingPrepareController : TrainingPrepareController
	{
		public TutorialTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, RouteManager routeManager, ARManager arManager) : base(buildConfig, userManager, routeManager, arManager)
		{
		}

		public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, System.Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
		{
			// The subscription check runs first and throws before any download starts for a user
			// with limited access.
			CheckSubscriptionWithExit(settings);
			var routeData = await CheckRouteWithExit(settings.RouteId, progress, token);
			var arData = await LoadArDataWithExit(routeData, progress, token);
			
			return TrainingScreenSettings.CreateTutorial(routeData, arData);
		}

	}
}
