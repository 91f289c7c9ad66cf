using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.Route
{
    /// <summary>
    /// The warm-up before a ride: a free ride at a fixed slope, saved as a warm-up phase.
    /// </summary>
    public class WarmupTraining : FreeRideTraining
    {
        public WarmupTraining(FreeRideRider rider, Guid trainingSessionId, string name)
            : base(rider, trainingSessionId, ActivityPhase.Warmup, name)
        {
        }
    }
}
