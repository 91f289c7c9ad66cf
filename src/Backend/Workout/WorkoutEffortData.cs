using System;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// One ride of a workout by the user: when, how long, and its TSS and IF (NaN when unknown).
    /// </summary>
    public class WorkoutEffortData
    {
        public int Id;
        /// <summary>
        /// Start of the ride, UTC.
        /// </summary>
        public DateTime Date;
        public TimeSpan Duration;
        public float Tss = float.NaN;
        public float If = float.NaN;
    }
}
