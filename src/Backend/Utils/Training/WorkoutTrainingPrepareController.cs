/*
 * Prepares workout settings. It builds or loads the workout and rejects missing and slope
 * workouts, then runs the shared subscription, route and AR steps. It then builds workout screen
 * settings with the trial challenge task and the session id. The workout checks run before the
 * subscription check, so a bad workout fails with a workout error first.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.AR;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout;
using Sydenor.UI.Training;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Utils.Training
{
	public class WorkoutTrainingPrepareController : TrainingPrepareController
	{
		private readonly WorkoutManager workoutManager;

		public WorkoutTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, RouteManager routeManager, ARManager arManager, WorkoutManager workoutManager)
			: base(buildConfig, userManager, routeManager, arManager)
		{
			this.workoutManager = workoutManager;
		}

		public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, System.Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
		{
			WorkoutData workoutData;
			if (WorkoutManager.IsFtpTest(settings.WorkoutId))
			{
				// FTP tests are generated locally from TargetFtp, so the InvalidFtp default is
				// rejected; the error message cites the allowed MmdFtp range.
				if (settings.TargetFtp == TrainingPrepareSettingsData.InvalidFtp)
				{
					throw new EnterWorkoutException(FailReason.InvalidFtp,
						$"Unable to start workout, invalid FTP",
						I18n.Workout.Get("targetFtpOutOfRangeErrorMessage", UserData.MmdFtp.Min, UserData.MmdFtp.Max)
						);
				}
				workoutData = WorkoutManager.CreateFtpTest(settings.WorkoutId, settings.TargetFtp);
			}
			else
			{
				// All other workouts are downloaded fresh through the WorkoutManager instance.
				workoutData = await workoutManager.GetFreshWorkoutAsync(settings.WorkoutId, token);
			}
			
			// Catches a null workout from either branch.
			if (workoutData == null)
			{
				throw new EnterWorkoutException(FailReason.LoadWorkoutFailed,
					$"Unable to start workout, loading workout failed",
					I18n.Workout.Get("workoutLoadFailed")
					);
			}

			// Slope workouts are refused with WorkoutTypeNotSupported.
			if (workoutData.Type == WorkoutType.Slope)
			{
				throw new EnterWorkoutException(FailReason.WorkoutTypeNotSupported,
					"Unable to start slope workout, not supported yet",
					I18n.Workout.Get("workoutTypeNotSupported")
				);
			}
			
			CheckSubscriptionWithExit(settings);
			
			var routeData     = await CheckRouteWithExit(settings.RouteId, progress, token);
			var arData        = await LoadArDataWithExit(routeData, progress, token);
			
			return TrainingScreenSettings.CreateWorkout(workoutData, routeData, arData, settings.TrialChallengeTask, settings.SessionId);
		}

	}
}
