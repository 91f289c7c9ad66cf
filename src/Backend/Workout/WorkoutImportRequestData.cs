namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// A workout file to import: its content and its name, whose extension tells the format.
    /// </summary>
    public class WorkoutImportRequestData
    {
        public byte[] Content { get; set; }

        public string FileName { get; set; }
    }
}
