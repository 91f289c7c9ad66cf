/*
 * Simulates a rider moving along a route trajectory. Each update derives a speed (for cycling,
 * from power through the physical model with drafting and reality adjustments), advances the route
 * distance, and then accumulates climb and maximum slope. Each distance advance is compared with
 * the previous update, and backward or implausibly large jumps set a flag and raise
 * RouteDistanceModifiedAction. Latitude, longitude, altitude and reality level are answered from
 * the route and the group-ride reality rather than from sample buffers.
 */
using Sydenor.Backend.Core;
using Sydenor.Backend.Training.Riders.Settings;
using System;
using Mapbox.Utils;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Drafting;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Represent a rider on the route.
    /// </summary>
    public sealed class RouteRider : BaseRouteRider
    {
        #region Fields

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        private string nameShort;
        private string nameLong;
        /// <summary>
        /// Route distance seen at the end of the previous update. It is compared with the new
        /// distance to detect jumps and is reset by BackToStart.
        /// </summary>
        private double lastRouteDistance;

        private static bool Debug
        {
            get { return log.IsDebugEnabled; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Environment changing factor.
        /// </summary>
        public double RealityLevel { get; set; } = 1.0;

        /// <summary>
        /// Steepest route slope met during updates. It is NaN until the first update, so any first
        /// slope, even a negative one, becomes the maximum.
        /// </summary>
        public double MaxSlope { get; private set; } = double.NaN;

        public RouteRider(BaseRouteRiderSettings settings) : base(settings)
        {
            // Only cycling riders get a drafting controller. The cycling speed calculation reads
            // its Factor, and that path is only taken for cycling.
            if (settings.Sport == SportProfile.Cycling)
                DraftingController = new DraftingController(riderId, PhysicalModel);

            InitializeSamplesBuffers();
        }

        public override string NameShort
        {
            get
            {
                if (!UseRealName)
                    return base.NameShort;

                // Formatted once from the real-name fields and cached, so later changes to
                // Username, Firstname or Lastname are not reflected.
                return nameShort ?? (nameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, Username, Firstname, Lastname));
            }
        }

        public override string NameLong
        {
            get
            {
                if (!UseRealName)
                    return base.NameLong;

                return nameLong ?? (nameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, Username, Firstname, Lastname));
            }
        }

        /// <summary>
        /// Use user's real name.
        /// </summary>
        public bool UseRealName { get; set; }

        public GroupRideReality RideReality { get; set; }

        public DraftingController DraftingController { get; }

        /// <summary>
        /// All climbs up to now.
        /// </summary>
        public double Climb { get; private set; }

        public double AccelerationFactor { get; private set; }

        public bool RealityLevelModified { get; private set; }

        public bool RouteDistanceModified { get; private set; }

        public event Action RouteDistanceModifiedAction;

        public override void BackToStart()
        {
            base.BackToStart();

            // Syncing the last seen distance to the reset position keeps the next jump check from
            // treating the return to start as a modified distance.
            lastRouteDistance = RouteDistance;
        }

        protected override void InitializeSamplesBuffers()
        {
            if (Sport == SportProfile.Cycling)
                AddAttributeBuffer(SydenorAttribute.Power);

            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
            AddAttributeBuffer(SydenorAttribute.Latitude);
            AddAttributeBuffer(SydenorAttribute.Longitude);
            AddAttributeBuffer(SydenorAttribute.Altitude);
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Latitude)
            {
                // Route positions hold latitude in x and longitude in y; without a route the value
                // is NaN.
                return Route?.GetLatLon(RouteDistance).x ?? double.NaN;
            }

            if (attribute == SydenorAttribute.Longitude)
            {
                return Route?.GetLatLon(RouteDistance).y ?? double.NaN;
            }

            if (attribute == SydenorAttribute.Altitude)
            {
                return Route.GetElevation(RouteDistance);
            }

            if (attribute == SydenorAttribute.RealityLevel)
            {
                return RideReality?.RealityLevel ?? double.NaN;
            }

            return base.GetCurrentValue(attribute);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            base.UpdateCurrentValues(deltaTime, deltaTrainingTime);

            // The base update has still run, but the movement step is skipped when
            // RealRider.ShouldUpdateCurrentValues rejects this training time step.
            if (!RealRider.ShouldUpdateCurrentValues(deltaTrainingTime))
                return;

            // Slope is taken at the position before moving, so this step's speed reflects the
            // gradient where the step begins.
            var slope = Route.GetSlope(RouteDistance);
            double routeDistanceOld, climbOld;
            Speed = Sport switch
            {
                SportProfile.Cycling => CalculateCurrentSpeedCycling(deltaTime, slope),
                SportProfile.Running => CalculateCurrentSpeedRunning(),
                _ => 0
            };

            UpdateAccelerationFactor(deltaTime);

            routeDistanceOld = RouteDistance;
            UpdateDistance(deltaTrainingTime);

            CheckRouteDistanceModified(lastRouteDistance, RouteDistance, deltaTrainingTime);
            lastRouteDistance = RouteDistance;

            // Climb is added only for the stretch just covered, from the distance saved before
            // UpdateDistance to the new one.
            climbOld = Route.GetClimbBetween(routeDistanceOld, RouteDistance);
            Climb += climbOld;

            if (double.IsNaN(MaxSlope) || slope > MaxSlope)
            {
                MaxSlope = slope;
            }

            // Once any update runs with RealityLevel other than 1.0 the flag stays set; nothing
            // here clears it.
            if (RealityLevel != 1.0)
                RealityLevelModified = true;
        }

        private double CalculateCurrentSpeedCycling(double deltaTime, double slope)
        {
            var power = GetCurrentValue(SydenorAttribute.Power);

            if (double.IsNaN(power))
            {
                power = 0;
            }

            // Only uphill slopes are scaled: with RealityLevel 0.5 a slope of 0.06 is ridden as
            // 0.03, while descents keep their full gradient. A NaN power reading has already been
            // turned into zero so the model still coasts.
            if (slope > 0)
            {
                slope *= RealityLevel;
            }

            // Without group-ride reality the force multiplier defaults to 1.0.
            var forceMultiplier = RideReality?.ForceReductionCoefficient ?? 1.0;

            return PhysicalModel.CalculateSpeed(Speed, power, slope, DraftingController.Factor, deltaTime, forceMultiplier);
        }

        private void UpdateAccelerationFactor(double deltaTime)
        {
            if (Sport != SportProfile.Cycling)
                return;

            var curPower = GetCurrentValue(SydenorAttribute.Power);
            var p5 = samplesBuffers[SydenorAttribute.Power]
                .GetMovingAverage(PeakPowerExtension.DurationInSeconds(ValuesBufferStatsTimeSpan.TimeSpan5Seconds));
            // The factor rises only during a surge: current power more than 100 above the
            // five-second average while that average exceeds half of FTP. With FTP 250, an average
            // of 200 and current power 320 qualifies; an average of 120 does not.
            if (!double.IsNaN(p5) && !double.IsNaN(curPower) && curPower > p5 + 100 && p5 > Ftp / 2)
            {
                AccelerationFactor += deltaTime / 2; // Increase if we accelerate more than p5 + 100
            }
            else
            {
                AccelerationFactor -= deltaTime / 5; // Decrease by default
            }
            // Rising by half the elapsed seconds and falling by a fifth, the factor goes from 0 to
            // 1 after two seconds of sustained surge and back to 0 after five seconds without one.
            AccelerationFactor = Mathd.Clamp01(AccelerationFactor);
        }

        private void CheckRouteDistanceModified(double oldDistance, double newDistance, double deltaTrainingTime)
        {
            var delta = newDistance - oldDistance;

            // Any backward move counts as modified and returns immediately.
            if (delta < 0)
            {
                RouteDistanceModified = true;
                RouteDistanceModifiedAction?.Invoke();

                return;
            }

            // The allowed advance is 20 per second of training time plus 10%. With a 0.5 s step,
            // 10 becomes 11, so a jump of 12 is flagged and 10.5 is not.
            var maxAllowedDelta = deltaTrainingTime * 20d;

            // 10% as a cushion for lags and fps change
            maxAllowedDelta *= 1.1d;

            if (delta > maxAllowedDelta)
            {
                RouteDistanceModified = true;
                RouteDistanceModifiedAction?.Invoke();
            }
        }

        protected override void UpdateAchievements()
        {
            base.UpdateAchievements();

            // The cumulative Climb, not this step's climb, is reported as the elevation sample.
            CareerSession.UpdateAchievements(CareerAchievementSampleAttribute.Elevation,
                new System.Collections.Generic.Dictionary<string, double>
                {
                    {"sample", Climb}
                }
            );
        }
        #endregion
    }
}
