/*
 * A route rider driven by a structured workout. It keeps two speeds. Speed uses the route's real
 * slope at RouteDistance and moves the rider along the route. workoutSpeed uses the workout's
 * slope, TargetValue for slope workouts and flat otherwise. workoutSpeed integrates into
 * workoutDistance, which is reported as ActivityDistance and as the Speed and Distance activity
 * values. Samples are buffered for power, speed, distance and the target attribute that matches
 * the workout type.
 */
using System;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Training.Riders
{
    public sealed class WorkoutRider : BaseRouteRider
    {
        private readonly SydenorAttribute workoutTargetAttribute;
        private const double MinSpeed = 2;
        private double workoutSpeed;
        private double workoutDistance;

        public WorkoutRider(WorkoutRiderSettings settings) : base(settings)
        {
            Workout = settings.WorkoutData;
            // This must be set before InitializeSamplesBuffers, which adds a buffer for it. An
            // unknown workout type throws during construction.
            workoutTargetAttribute = Workout.Type switch
            {
                WorkoutType.Power => SydenorAttribute.TargetPower,
                WorkoutType.PowerWeight => SydenorAttribute.TargetPowerPerKg,
                WorkoutType.FTP => SydenorAttribute.TargetFTP,
                WorkoutType.Slope => SydenorAttribute.TargetSlope,
                _ => throw new Exception($"Unknown {nameof(WorkoutType)}: {Workout.Type}")
            };
            InitializeSamplesBuffers();
        }

        public override double ActivityDistance => workoutDistance;
        public WorkoutData Workout { get; }
        public double TargetValue { get; set; }
        public double TargetValueOrig { get; set; }
        public double WorkoutTime { get; set; }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            // Position comes from the route at RouteDistance, not from workoutDistance, and is NaN
            // without a route.
            if (attribute == SydenorAttribute.Latitude)
                return Route?.GetLatLon(RouteDistance).x ?? double.NaN;
            if (attribute == SydenorAttribute.Longitude)
                return Route?.GetLatLon(RouteDistance).y ?? double.NaN;
            // All four target attributes return the same TargetValue, whichever one the workout
            // uses.
            if (attribute is SydenorAttribute.TargetSlope or SydenorAttribute.TargetPower or SydenorAttribute.TargetFTP or SydenorAttribute.TargetPowerPerKg)
                return TargetValue;
            return base.GetCurrentValue(attribute);
        }

        protected override double GetCurrentActivityValue(SydenorAttribute attribute)
        {
            return attribute switch
            {
                SydenorAttribute.Speed => workoutSpeed,
                SydenorAttribute.Distance => workoutDistance,
                _ => base.GetCurrentActivityValue(attribute)
            };
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            base.UpdateCurrentValues(deltaTime, deltaTrainingTime);

            // The base update always runs first. The workout-specific values advance only when the
            // base gate allows it.
            if (!ShouldUpdateCurrentValues(deltaTrainingTime))
                return;

            Speed = Sport switch
            {
                SportProfile.Cycling => CalculateCurrentSpeedCycling(deltaTime),
                SportProfile.Running => CalculateCurrentSpeedRunning(),
                _ => 0.0
            };

            // workoutSpeed and workoutDistance are updated before the base distance step, which
            // uses the Speed just set.
            UpdateWorkoutActivityDataValues(deltaTime, deltaTrainingTime);
            UpdateDistance(deltaTrainingTime);
        }

        private double CalculateCurrentSpeedCycling(double deltaTime)
        {
            var power = GetCurrentValue(SydenorAttribute.Power);
            // No power gives 0, which skips the MinSpeed floor. Any power keeps the route speed at
            // 2 or more.
            if (double.IsNaN(power) || power == 0)
                return 0.0;

            var slope = Route.GetSlope(RouteDistance);
            return Math.Max(PhysicalModel.CalculateSpeed(Speed, power, slope, 0, deltaTime), MinSpeed);
        }

        // Calculate speed, distance and others for workout(ERG/Slope). Based on current power with workout grade.
        private void UpdateWorkoutActivityDataValues(double deltaTime, double deltaTrainingTime)
        {
            // calculate current speed
            var slope = Workout.Type == WorkoutType.Slope ? TargetValue : 0;

            if (Sport == SportProfile.Cycling)
            {
                var power = GetCurrentValue(SydenorAttribute.Power);
                if (double.IsNaN(power) || power == 0)
                {
                    // Unlike route speed there is no floor here, so workout distance stops growing
                    // with no power.
                    workoutSpeed = 0;
                }
                else
                {
                    workoutSpeed = PhysicalModel.CalculateSpeed(workoutSpeed, power, slope, 0, deltaTime);
                }
            }
            else if (Sport == SportProfile.Running)
            {
                // Running has no power model, so the workout speed follows the route speed.
                workoutSpeed = Speed;
            }
            
            // update distance
            workoutDistance += workoutSpeed * deltaTrainingTime;
        }

        public override void BackToStart()
        {
            // Only the route position resets. workoutDistance keeps its accumulated value.
            RouteDistance = 0.0;
        }

        public override void Finish(double trainingTime)
        {
            // The final sample is stored at the training time truncated toward zero, so 125.9
            // becomes 125.
            TryAddCurrentValueToBuffers((int)trainingTime);
        }

        protected override void InitializeSamplesBuffers()
        {
            AddAttributeBuffer(SydenorAttribute.Power);
            AddAttributeBuffer(workoutTargetAttribute);
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
        }

        protected override int GetSampleCount()
        {
            // The count follows the target buffer, and is 0 if that buffer is missing.
            return samplesBuffers.TryGetValue(workoutTargetAttribute, out var buffer) ? buffer.Count : 0;
        }
    }
}
