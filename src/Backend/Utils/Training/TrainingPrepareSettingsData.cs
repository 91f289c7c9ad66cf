/*
 * Settings object handed to the training prepare controllers, which may also modify it: the watch
 * controller, for example, replaces RouteId with the event's route.
 */
using System;
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.Utils.Training
{
	public class TrainingPrepareSettingsData
	{
		public const int InvalidFtp = -1;
		
		public int         WorkoutId { get; set; }
		public int         RouteId { get; set; }
		public EventData   EventData { get; set; }
		public SportProfile Sport { get; set; }
		public bool RaceMode { get; set; }
		public bool HasResistanceController { get; set; }
		public bool Tutorial { get; set; }
		public bool WatchMode { get; set; }
		/// <summary>
		/// TargetFtp starts at InvalidFtp (-1), which the workout controller rejects for FTP tests,
		/// so callers must set it in that case.
		/// </summary>
		public int TargetFtp { get; set; } = InvalidFtp;
		public Guid SessionId { get; set; } = Guid.NewGuid();
		
		public TrialChallengeTaskData TrialChallengeTask { get; set; }

		/// <summary>
		/// DoWorkout tasks carry the workout id; other task types ride the route only, with race
		/// mode on just for RideTimeTrial. Sport is Cycling in both cases.
		/// </summary>
		public static TrainingPrepareSettingsData CreateTrialChallengeTask(TrialChallengeTaskData task)
		{
			if (task.TaskType == TrialChallengeTaskType.DoWorkout)
			{
				return new TrainingPrepareSettingsData
				{
					WorkoutId = task.WorkoutId,
					RouteId = task.RouteId,
					Sport = SportProfile.Cycling,
					TrialChallengeTask = task
				};
			}
			else
			{
				return new TrainingPrepareSettingsData
				{
					RouteId = task.RouteId,
					Sport = SportProfile.Cycling,
					RaceMode = task.TaskType == TrialChallengeTaskType.RideTimeTrial,
					TrialChallengeTask = task
				};
			}
		}
	}
}
