/*
 * Serializable pair of a pause start time and a duration, filled through the two-argument
 * constructor or field by field after the parameterless one.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityPauseData
    {
        /// <summary>
        /// Předpokládá následující strukturu:
        /// { startTime: double ,duration: double}
        /// </summary>

        public double StartTime;
        public double Duration;

        public ActivityPauseData(double startTime, double duration)
        {
            StartTime = startTime;
            Duration = duration;
        }

        public ActivityPauseData()
        {
        }
    }
}
