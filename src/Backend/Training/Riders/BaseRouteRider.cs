using System;
using PeldaRia.Trajectories;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// The user riding along a route: RouteDistance is the position on the route, Distance what
    /// was ridden, and the two part when the position is moved (back to start, teleport).
    /// </summary>
    public abstract class BaseRouteRider : RealRider, IRouteRider
    {
        private int lapCount = 1;
        private double lapLength;

        protected BaseRouteRider(BaseRouteRiderSettings settings) : base(settings)
        {
            Route = settings.Route;
            lapLength = Route?.Length ?? 0;
            JerseyId = settings.ForceJerseyId ?? settings.UserData?.JerseyId ?? 0;
            FinishTime = RouteFinishTime.InvalidFinishTime;
        }

        public event Action<IRouteRider> FinishLineCrossed = _ => { };

        public Trajectory Route { get; }

        public double RouteDistance { get; set; }

        public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;

        public int JerseyId { get; }

        public bool IsAtFinish => Route != null && RouteDistance >= Route.Length;

        public double FinishTime { get; private set; }

        public bool HiddenInRiderListViews { get; set; }

        public virtual void BackToStart()
        {
            RouteDistance = 0.0;
            FinishTime = RouteFinishTime.InvalidFinishTime;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        /// <summary>
        /// Moves the rider on by its speed; the route position stops at the route's end, where the
        /// finish time is taken and FinishLineCrossed raised once.
        /// </summary>
        protected void UpdateDistance(double deltaTrainingTime)
        {
            var delta = Speed * deltaTrainingTime;
            Distance += delta;

            if (Route == null)
            {
                RouteDistance += delta;
                return;
            }

            var previousRouteDistance = RouteDistance;
            RouteDistance = Math.Min(RouteDistance + delta, Route.Length);

            if (previousRouteDistance < Route.Length && RouteDistance >= Route.Length)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }
    }
}
