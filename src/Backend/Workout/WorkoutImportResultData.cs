namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// The imported workout, and whether the import made a new one or found it already there.
    /// </summary>
    public class WorkoutImportResultData
    {
        public bool IsNew { get; set; }

        public WorkoutData Workout { get; set; }
    }
}
