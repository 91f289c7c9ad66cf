using System.Collections.Generic;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// Published after each refresh of the levels; Levels is null when the refresh failed.
    /// </summary>
    public class CareerLevelsRefreshedMessage
    {
        public CareerLevelsRefreshedMessage(IReadOnlyList<CareerLevelData> levels)
        {
            Levels = levels;
        }

        /// <summary>
        /// Every sublevel in ascending order of points.
        /// </summary>
        public IReadOnlyList<CareerLevelData> Levels { get; }
    }
}
