/*
 * Sorts career levels by ascending SydenorPoints, with a null level placed before any level.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// Orders levels by the points that reach them.
    /// </summary>
    public class CareerLevelComparer : IComparer<CareerLevelData>
    {
        public int Compare(CareerLevelData x, CareerLevelData y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x is null)
            {
                return -1;
            }

            if (y is null)
            {
                return 1;
            }

            // Levels with equal points compare as 0, so List.Sort may leave them in any order.
            return x.SydenorPoints.CompareTo(y.SydenorPoints);
        }
    }
}
