using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// A text shown to the rider at a time of the workout.
    /// </summary>
    public class WorkoutInstructionData
    {
        /// <summary>
        /// Seconds from the start of the workout.
        /// </summary>
        [DataMember(Name = "time")]
        public float Time;
        /// <summary>
        /// Seconds the text stays shown.
        /// </summary>
        [DataMember(Name = "duration")]
        public float Duration;
        [DataMember(Name = "text")]
        public string Text;
    }
}
