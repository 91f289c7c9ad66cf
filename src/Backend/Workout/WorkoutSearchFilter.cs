namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// What a workout list request asks for; zero, null and empty values are left out of the
    /// request.
    /// </summary>
    public class WorkoutSearchFilter
    {
        public int CategoryId { get; set; }

        /// <summary>
        /// Text the workout names are searched for.
        /// </summary>
        public string Name { get; set; }

        public int Limit { get; set; }

        /// <summary>
        /// WorkoutKind values to list.
        /// </summary>
        public int[] WorkoutTypes { get; set; }
    }
}
