using System;

namespace Sydenor.Backend.Training.Sample
{
    public static class PeakPowerExtension
    {
        /// <summary>
        /// Length of the time span in seconds, which is also its number of 1 Hz samples.
        /// </summary>
        public static int DurationInSeconds(this ValuesBufferStatsTimeSpan timeSpan)
        {
            switch (timeSpan)
            {
                case ValuesBufferStatsTimeSpan.TimeSpan5Seconds: return 5;
                case ValuesBufferStatsTimeSpan.TimeSpan30Seconds: return 30;
                case ValuesBufferStatsTimeSpan.TimeSpan1Minute: return 60;
                case ValuesBufferStatsTimeSpan.TimeSpan5Minutes: return 300;
                case ValuesBufferStatsTimeSpan.TimeSpan20Minutes: return 1200;
                default: throw new ArgumentOutOfRangeException(nameof(timeSpan), timeSpan, null);
            }
        }
    }
}
