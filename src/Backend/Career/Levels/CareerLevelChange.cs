namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// A level reached during a training session.
    /// </summary>
    public class CareerLevelChange
    {
        public CareerLevelData NewLevel { get; set; }

        /// <summary>
        /// Zero-based index of NewLevel among all levels; -1 when unknown.
        /// </summary>
        public int NewLevelIndex { get; set; }

        /// <summary>
        /// The main level that NewLevel belongs to.
        /// </summary>
        public CareerMainLevelData CurrentMainLevel { get; set; }
    }
}
