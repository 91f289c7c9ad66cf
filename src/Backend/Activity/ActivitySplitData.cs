/*
 * Serializable record of one split, holding a distance and a time as doubles, filled through the
 * two-argument constructor or field by field.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivitySplitData
    {
        /// <summary>
        /// Předpokládá následující strukturu:
        /// { distance: number, time: timeinmillis }
        /// </summary>
        public double Distance;
        public double Time;

        public ActivitySplitData(double distance, double time)
        {
            Distance = distance;
            Time = time;
        }

        public ActivitySplitData()
        {
        }
    }
}
