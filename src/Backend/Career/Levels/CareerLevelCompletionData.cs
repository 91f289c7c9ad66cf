using System;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// When a level was reached and how long it took from reaching the level before it.
    /// </summary>
    public class CareerLevelCompletionData
    {
        public string LevelId { get; set; }

        /// <summary>
        /// UTC.
        /// </summary>
        public DateTime ReachedAt { get; set; }

        /// <summary>
        /// Null for the first level, or when the level before has no date.
        /// </summary>
        public TimeSpan? Duration { get; set; }
    }
}
