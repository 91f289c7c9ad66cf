/*
 * Serializable record of one pause, giving where it began in moving and elapsed time and how long
 * it lasted, copied unchanged from a Pause.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityPauseDataNew
    {
        [DataMember(Name = "startOffsetSecMovingTime")]
        public double StartOffsetMovingTimeInSeconds;

        [DataMember(Name = "startOffsetSecElapsedTime")]
        public double StartOffsetElapsedTimeInSeconds;
        
        [DataMember(Name = "durationSec")]
        public double DurationInSeconds;
    }
}
