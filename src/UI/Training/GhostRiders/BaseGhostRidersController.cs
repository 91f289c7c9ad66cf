/*
 * Keeps a set of computer-driven ghost riders near a main rider and steers them so they stay close
 * to it. Update first reconciles the owned list with the desired GhostRidersCount. It creates
 * riders seeded from the main rider's position, speed and power, or drops the newest riders. It
 * then adjusts every owned rider's power, speed, cadence and ride parameters relative to the main
 * rider. Subclasses supply MainRider and the AddGhostRider and RemoveGhostRider hooks, and the
 * base calls those hooks in step with its own list.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

using PeldaRia.Maths;
using Sydenor.Backend;

namespace Sydenor.UI.Training.GhostRiders
{
    /// <summary>
    /// Defines base for any kind of ghost riders controllers.
    /// </summary>
    public abstract class BaseGhostRidersController
    {
        #region Fields
        protected readonly ITraining training;
        /// <summary>
        /// Owned riders in creation order; trimming removes from the end, so the newest riders go
        /// first.
        /// </summary>
        private readonly List<GhostRider> ghostRiders = new List<GhostRider>();
        /// <summary>
        /// When false, the count is never reconciled, so the list stays empty and steering returns
        /// at once.
        /// </summary>
        protected readonly bool allowsGhostRiders;
        #endregion

        #region Properties
        /// <summary>
        /// Desired count set from outside; it takes effect on the next Update, not when assigned.
        /// </summary>
        public int GhostRidersCount { get; set; } = 0;
        protected abstract BaseRouteRider MainRider { get; }
        #endregion

        #region Constructor
        public BaseGhostRidersController(ITraining training, bool allowsGhostRiders)
        {
            this.training = training;
            this.allowsGhostRiders = allowsGhostRiders;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Count reconciliation runs before steering, so riders added in this call are also steered
        /// in this call.
        /// </summary>
        public virtual void Update()
        {
            this.UpdateGhostRidersCount();
            this.UpdateGhostRiders(this.ghostRiders);
        }
        #endregion

        #region Protected methods
        protected virtual void UpdateGhostRidersCount()
        {
            if (!allowsGhostRiders)
                return;
            int currentGhostRidersCount = this.ghostRiders.Count;
            int desiredGhostRidersCount = this.GhostRidersCount;
            if (desiredGhostRidersCount > currentGhostRidersCount)
            {
                var newGhostRiders =
                    GhostRidersFactory.CreateRiders(MainRider.Ftp, MainRider.Weight, MainRider.Route, currentGhostRidersCount, desiredGhostRidersCount);
                double mainRiderDistance = MainRider.RouteDistance;
                double mainRiderSpeed = MainRider.Speed;
                double mainRiderPower = MainRider.GetCurrentValue(SydenorAttribute.Power);
                // A NaN power reading is treated as zero, so spawned riders get a number rather
                // than NaN.
                if (double.IsNaN(mainRiderPower))
                    mainRiderPower = 0d;
                foreach (var newGhostRider in newGhostRiders)
                {
                    // The subclass hook receives each rider before its distance, speed and power
                    // are seeded.
                    AddGhostRider(newGhostRider);
                    this.ghostRiders.Add(newGhostRider);
                    if (mainRiderDistance > 0d)
                    {
                        // New riders start 5 to 14 m ahead of the main rider, because the integer
                        // Range excludes its upper bound, and never past the route end.
                        newGhostRider.RouteDistance = System.Math.Min(mainRiderDistance + UnityEngine.Random.Range(5, 15), newGhostRider.Route.Length);
                    }
                    else
                    {
                        newGhostRider.RouteDistance = mainRiderDistance;
                    }
                    // Speed and power are the main rider's values, each scaled by a separate
                    // random factor of 0.9 to 1.1.
                    newGhostRider.Speed = UnityEngine.Random.Range(0.9f, 1.1f) * mainRiderSpeed;
                    newGhostRider.Power = UnityEngine.Random.Range(0.9f, 1.1f) * mainRiderPower;
                }
            }
            else if (desiredGhostRidersCount < currentGhostRidersCount)
            {
                // Example: with 5 owned and 2 desired, index runs 5, 4, 3 and removes list items
                // 4, 3 and 2.
                for (int index = currentGhostRidersCount; index > desiredGhostRidersCount; index--)
                {
                    var ghostRider = this.ghostRiders[index - 1];
                    this.ghostRiders.Remove(ghostRider);
                    RemoveGhostRider(ghostRider.Id);
                }
            }
        }

        protected virtual void UpdateGhostRiders(List<GhostRider> ridersToUpdate)
        {
            if (ridersToUpdate == null || ridersToUpdate.Count == 0)
                return;

            double mainRiderPower = MainRider.GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(mainRiderPower))
                mainRiderPower = 0d;

            foreach (var ghostRider in ridersToUpdate)
            {
                if (MainRider is RouteRider routeMainRider)
                {
                    ghostRider.RealityLevel = routeMainRider.RealityLevel;
                    // With no drafting controller the drafting factor is 0, and with no ride
                    // reality the coefficient is 1.
                    ghostRider.DraftingParameter = routeMainRider.DraftingController?.Factor ?? 0f;
                    ghostRider.ForceReductionCoefficient = routeMainRider.RideReality?.ForceReductionCoefficient ?? 1d;
                }

                // Cadence follows the power left by the previous update, because power is only
                // changed further down.
                if (ghostRider.Power == 0d)
                {
                    ghostRider.Cadence = 0;
                }
                else
                {
                    ghostRider.Cadence = ghostRider.DefaultCadence;
                }

                // A positive value means the ghost is behind the main rider, and a negative value
                // means it is ahead.
                double distanceDiff = MainRider.RouteDistance - ghostRider.RouteDistance;
                // Example: main rider at 1000 m and ghost at 700 m gives a difference of 300, so
                // the ghost moves to 976 to 985 m at 1.1 to 1.2 times the main rider's speed; Max
                // keeps it at 0 or above near the route start.
                if (System.Math.Abs(distanceDiff) > 200d)
                {
                    // catch up
                    ghostRider.RouteDistance = System.Math.Max(0, MainRider.RouteDistance - UnityEngine.Random.Range(15, 25));
                    ghostRider.Speed = UnityEngine.Random.Range(1.1f, 1.2f) * MainRider.Speed;
                    continue;
                }
                // A ghost more than 10 m ahead gets 80 to 90 percent of the main rider's power; if
                // that power is zero and the ghost is faster, its speed is cut to 85 to 95 percent
                // instead.
                if (distanceDiff < -10d)
                {
                    double ratio = VTMath.Lerp(-50d, 0.8, -10d, 0.9, distanceDiff);
                    ratio = VTMath.Clamp(ratio, 0.8, 0.9);
                    ghostRider.Power = mainRiderPower * ratio;

                    if (ghostRider.Power == 0d && ghostRider.Speed > MainRider.Speed)
                    {
                        ratio = VTMath.Lerp(-50d, 0.85, -10d, 0.95, distanceDiff);
                        ratio = VTMath.Clamp(ratio, 0.85, 0.95);
                        ghostRider.Speed = MainRider.Speed * ratio;
                    }
                    continue;
                }
                // A ghost more than 10 m behind gets 110 to 120 percent of the power, or, at zero
                // power and lower speed, 105 to 115 percent of the main rider's speed.
                if (distanceDiff > 10d)
                {
                    double ratio = VTMath.Lerp(10d, 1.1, 50d, 1.2, distanceDiff);
                    ratio = VTMath.Clamp(ratio, 1.1, 1.2);
                    ghostRider.Power = mainRiderPower * ratio;

                    if (ghostRider.Power == 0d && ghostRider.Speed < MainRider.Speed)
                    {
                        ratio = VTMath.Lerp(10d, 1.05, 50d, 1.15, distanceDiff);
                        ratio = VTMath.Clamp(ratio, 1.05, 1.15);
                        ghostRider.Speed = MainRider.Speed * ratio;
                    }
                    continue;
                }
                // Within 10 m, a ghost at zero power restarts once the main rider pedals; the
                // floor of 100 means a main rider at 60 gives the ghost 90 to 110.
                if (ghostRider.Power == 0d && mainRiderPower > 0)
                {
                    double ratio = UnityEngine.Random.Range(0.9f, 1.1f);
                    ghostRider.Power = ratio * System.Math.Max(mainRiderPower, 100d);
                }
            }
        }

        /// <summary>
        /// Called with each new rider before it enters the owned list.
        /// </summary>
        protected abstract void AddGhostRider(GhostRider rider);

        /// <summary>
        /// Called with the rider's Id after it has left the owned list.
        /// </summary>
        protected abstract void RemoveGhostRider(int riderId);
        #endregion
    }
}
