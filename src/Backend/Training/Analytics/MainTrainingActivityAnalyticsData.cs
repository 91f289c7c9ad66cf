/*
 * Property bag that a training fills in for analytics; TrainingAnalytics copies most fields into
 * the activity record event and derives the completion percentage from Time and WorkedTime for
 * workouts, or from Distance and RouteLength for other types.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using System;

namespace Sydenor.Backend.Training.Analytics {
	public class MainTrainingActivityAnalyticsData {
		public IRider UserRider { get; set; }
		public double RouteLength { get; set; }
		public int RouteId { get; set; }
		public int? EventId { get; set; }
		public double DelayedStart { get; set; }
		public double Time { get; set; }
		public double TotalPauseTime { get; set; }
		public double WorkedTime { get; set; }
		public double Distance { get; set; }
		public AnalyticTrainingType TrainingType { get; set; }
		public int? WorkoutId { get; set; }
		public int GhostRiderCount { get; set; }
		public int VirtualRiderCount { get; set; }
		public Guid AnalyticActivityId { get; set; }
		public bool PersonalBestEnabled  { get; set; }
		public double RealityLevel { get; set; }
	}
}
