using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.Route
{
    /// <summary>
    /// The cool-down after a ride: a free ride at a fixed slope, saved as a cool-down phase.
    /// </summary>
    public class CooldownTraining : FreeRideTraining
    {
        public CooldownTraining(FreeRideRider rider, Guid trainingSessionId, string name)
            : base(rider, trainingSessionId, ActivityPhase.Cooldown, name)
        {
        }
    }
}
