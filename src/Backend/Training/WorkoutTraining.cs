using System;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// A structured workout ridden along a route video: the interval at the workout time gives the
    /// target, which the trainer gets as a target power (ERG) or, for slope workouts, as a slope.
    /// </summary>
    public class WorkoutTraining : BaseRouteTraining<WorkoutRider>
    {
        /// <summary>
        /// Slope the trainer holds while the training is not running.
        /// </summary>
        private const double PauseTargetSlope = 0.005;

        /// <summary>
        /// An FTP test takes 95 % of the best 20-minute power as the new FTP.
        /// </summary>
        private const double FtpTestPowerRatio = 0.95;

        private readonly RouteDetailData routeData;
        private readonly Func<WorkoutIntervalData, double> targetSelector;

        public WorkoutTraining(WorkoutRider rider, RouteDetailData route, Guid trainingSessionId,
            Func<WorkoutIntervalData, double> targetSelector)
            : base(rider, trainingSessionId)
        {
            routeData = route;
            this.targetSelector = targetSelector ?? throw new ArgumentNullException(nameof(targetSelector));
            // The post-workout summary imports or discards the activity and its career session.
            AllowActivityImport = false;
            UpdateTarget();
        }

        public WorkoutData Workout => MainRider.Workout;

        /// <summary>
        /// Seconds into the workout.
        /// </summary>
        public double WorkoutTime => MainRider.WorkoutTime;

        /// <summary>
        /// The interval at the workout time; the last one after the workout's end, null for a
        /// workout without intervals.
        /// </summary>
        public WorkoutIntervalData CurrentInterval { get; private set; }

        private bool IsFtpTest => Workout.IsFtpTest();

        protected override void UpdateRiders()
        {
            if (InProgress)
            {
                MainRider.WorkoutTime = Time;
                UpdateTarget();
            }

            base.UpdateRiders();
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            if (!IsRunning)
            {
                return controller.SetTargetSlope(MainRider.PhysicalModel, PauseTargetSlope);
            }

            switch (Workout.Type)
            {
                case WorkoutType.Slope:
                    return controller.SetTargetSlope(MainRider.PhysicalModel, MainRider.TargetValue);
                case WorkoutType.Power:
                    return controller.SetTargetPower(MainRider.TargetValue);
                case WorkoutType.PowerWeight:
                    return controller.SetTargetPower(MainRider.TargetValue * MainRider.Weight);
                case WorkoutType.FTP:
                    return controller.SetTargetPower(MainRider.TargetValue / 100 * MainRider.Ftp);
                default:
                    return false;
            }
        }

        public override ActivityData CreateActivity()
        {
            var activity = base.CreateActivity();
            if (activity == null)
            {
                return null;
            }

            activity.Name = Workout.Name;
            activity.TrainingType = IsFtpTest ? ActivityTrainingType.FTPTest : ActivityTrainingType.Workout;
            activity.WorkoutId = Workout.Id;
            activity.RouteId = routeData?.Id ?? 0;
            if (IsFtpTest)
            {
                activity.FtpTestResult = GetFtpTestResult();
            }

            return activity;
        }

        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var builder = base.SetUpActivityDataBuilder();
            if (builder == null)
            {
                return null;
            }

            builder
                .SetWorkoutId(Workout.Id)
                .SetTitle(Workout.Name)
                .SetActivityPhase(ActivityPhase.Normal)
                .SetActivityType(IsFtpTest ? ActivityTrainingTypeNew.WorkoutFtpTest : ActivityTrainingTypeNew.Workout);

            if (routeData != null)
            {
                builder.SetRouteId(routeData.Id);
            }

            return builder;
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var data = base.GetAnalyticsData();
            data.TrainingType = AnalyticTrainingType.Workout;
            data.WorkoutId = Workout.Id;
            data.WorkedTime = Workout.Duration;
            data.RouteId = routeData?.Id ?? 0;
            return data;
        }

        private void UpdateTarget()
        {
            CurrentInterval = GetInterval(WorkoutTime);
            if (CurrentInterval == null)
            {
                return;
            }

            MainRider.TargetValueOrig = targetSelector(CurrentInterval);
            // Slope workouts give percent; the rider and the trainer take a fraction.
            MainRider.TargetValue = Workout.Type == WorkoutType.Slope
                ? MainRider.TargetValueOrig / 100
                : MainRider.TargetValueOrig;
        }

        private WorkoutIntervalData GetInterval(double workoutTime)
        {
            var intervals = Workout?.Intervals;
            if (intervals == null || intervals.Count == 0)
            {
                return null;
            }

            double end = 0;
            foreach (var interval in intervals)
            {
                end += interval.Duration;
                if (workoutTime < end)
                {
                    return interval;
                }
            }

            return intervals.Last();
        }

        /// <summary>
        /// Succeeds when the test was ridden to its end (Duration leaves the cool-down out) and
        /// gave a 20-minute peak power.
        /// </summary>
        private ActivityFtpTestResult GetFtpTestResult()
        {
            var peak = MainRider.PowerBuffer?.GetPeakPower(ValuesBufferStatsTimeSpan.TimeSpan20Minutes) ?? double.NaN;
            if (double.IsNaN(peak) || WorkoutTime < Workout.Duration)
            {
                return new ActivityFtpTestResult { Success = false };
            }

            return new ActivityFtpTestResult
            {
                Success = true,
                NewValue = (int)Math.Round(FtpTestPowerRatio * peak)
            };
        }
    }
}
