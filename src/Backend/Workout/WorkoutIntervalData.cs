using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// One step of a workout: how long it lasts and what it targets. PrimaryValue is in the unit of
    /// the workout's WorkoutType (watts, watts per kilogram, percent of FTP or percent slope).
    /// </summary>
    public class WorkoutIntervalData
    {
        [DataMember(Name = "id")]
        public int Id;
        /// <summary>
        /// Seconds.
        /// </summary>
        [DataMember(Name = "duration")]
        public float Duration;
        [DataMember(Name = "primary_value")]
        public float PrimaryValue;
        /// <summary>
        /// Target cadence in rpm; 0 for none.
        /// </summary>
        [DataMember(Name = "secondary_value")]
        public float SecondaryValue;
    }
}
