/*
 * Serializable summary of one lap, with start offsets in moving and elapsed time and its own
 * durations and distance, filled by FillActivityLapData with times rounded to three decimals.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityLapDataNew
    {
        [DataMember(Name = "startOffsetSecMovingTime")]
        public double StartOffsetMovingTimeInSeconds;

        [DataMember(Name = "startOffsetSecElapsedTime")]
        public double StartOffsetElapsedTimeInSeconds;
        
        [DataMember(Name = "startOffsetM")]
        public double StartDistanceInMetres;

        /// <summary>
        /// Elapsed time of this lap alone, not an offset from the start of the activity.
        /// </summary>
        [DataMember(Name = "elapsedTimeSec")]
        public double ElapsedTimeInSeconds;

        [DataMember(Name = "movingTimeSec")]
        public double MovingTimeInSeconds;

        [DataMember(Name = "distanceM")]
        public double TraveledDistanceInMetres;
    }
}
