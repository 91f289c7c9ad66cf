/*
 * Moves a computer rider along a route. Each update reads the slope at the current distance,
 * scales climbs by RealityLevel, turns the Power set from outside into a new speed with the
 * physics model, and adds speed times training time to RouteDistance, capped at the route length.
 * The step that first reaches the end records FinishTime and raises FinishLineCrossed. BackToStart
 * resets the progress, and SetMultiLap makes LapDistance report the distance within the current
 * lap.
 */
using System;
using PeldaRia.Trajectories;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Computer rider kept near the user by its controller, which sets its power (and at times its
    /// speed and position); it rides that power through the physics model on the route's slope
    /// with the user's reality level, drafting and force reduction.
    /// </summary>
    public class GhostRider : Rider, IRouteRider
    {
        /// <summary>
        /// Stays 1 until SetMultiLap is called; only a count above 1 makes LapDistance map route
        /// distance into a lap.
        /// </summary>
        private int lapCount = 1;
        private double lapLength;

        public GhostRider(GhostRiderSettings settings) : base(settings)
        {
            Route = settings.Route;
            Username = settings.UserName;
            Gender = settings.Gender;
            SkinColor = settings.SkinColor;
            UserColor = settings.UserColor;
            JerseyId = settings.JerseyId;
            Ftp = settings.Ftp;
            AvatarUrl = settings.AvatarUrl;
            DefaultCadence = settings.DefaultCadence;

            // Starts as the full route length, which means a single lap.
            lapLength = Route.Length;
            // The finish time is unset until the route end is reached.
            FinishTime = RouteFinishTime.InvalidFinishTime;
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event Action<IRouteRider> FinishLineCrossed = _ => { };

        /// <summary>
        /// Hides the base Id so it can be set; the setter writes the base riderId field.
        /// </summary>
        public new int Id
        {
            get => riderId;
            set => riderId = value;
        }

        /// <summary>
        /// Hides the base Speed so that it can be set from outside as well.
        /// </summary>
        public new double Speed
        {
            get => base.Speed;
            set => base.Speed = value;
        }

        public double Power { get; set; }

        public double Cadence { get; set; }

        public int DefaultCadence { get; }

        /// <summary>
        /// Scales climbs only, as for the user.
        /// </summary>
        public double RealityLevel { get; set; } = 1.0;

        public double DraftingParameter { get; set; }

        public double ForceReductionCoefficient { get; set; } = 1.0;

        public Trajectory Route { get; }

        public double RouteDistance { get; set; }

        public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;

        public int JerseyId { get; }

        /// <summary>
        /// Becomes true once the capped distance equals the route length.
        /// </summary>
        public bool IsAtFinish => RouteDistance >= Route.Length;

        public double FinishTime { get; private set; }

        public bool HiddenInRiderListViews { get; set; }

        public void BackToStart()
        {
            RouteDistance = 0.0;
            Speed = 0.0;
            // Clearing the finish time lets the next crossing record it and raise the event again.
            FinishTime = RouteFinishTime.InvalidFinishTime;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return attribute == SydenorAttribute.Power || attribute == SydenorAttribute.Cadence ||
                   attribute == SydenorAttribute.Speed || attribute == SydenorAttribute.Distance;
        }

        /// <summary>
        /// Latitude and longitude are read from the route at the current distance even though
        /// SupportAttribute does not list them; any other attribute gives NaN.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    return Power;
                case SydenorAttribute.Cadence:
                    return Cadence;
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Distance:
                    return RouteDistance;
                case SydenorAttribute.Latitude:
                    return Route.GetLatLon(RouteDistance).x;
                case SydenorAttribute.Longitude:
                    return Route.GetLatLon(RouteDistance).y;
                default:
                    return double.NaN;
            }
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // Steps with zero or negative training time, or with a second or more, are skipped
            // whole, so the rider's speed and distance stay unchanged.
            if (deltaTrainingTime <= 0 || deltaTrainingTime >= 1)
            {
                return;
            }

            var slope = Route.GetSlope(RouteDistance);
            // Only climbs are scaled: at RealityLevel 0.5, a slope of 5 becomes 2.5, while -5
            // stays -5.
            if (slope > 0)
            {
                slope *= RealityLevel;
            }

            // The new speed uses deltaTime, but the distance below uses deltaTrainingTime.
            Speed = PhysicalModel.CalculateSpeed(Speed, Power, slope, DraftingParameter, deltaTime, ForceReductionCoefficient);

            var previousRouteDistance = RouteDistance;
            // The distance is capped at the route length. For example, at 9998 m on a 10000 m
            // route, 10 m/s for 0.5 s gives min(10003, 10000) = 10000.
            RouteDistance = Math.Min(RouteDistance + Speed * deltaTrainingTime, Route.Length);

            // This holds only on the step that reaches the end from below; later steps already
            // start at the length, so it does not hold again until BackToStart.
            if (previousRouteDistance < Route.Length && RouteDistance >= Route.Length)
            {
                // The recorded finish time includes the start offset.
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }
    }
}
