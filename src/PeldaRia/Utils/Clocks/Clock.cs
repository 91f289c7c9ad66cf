using System;
using System.Diagnostics;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// The app's monotonic clock: real time since the app started, read from a stopwatch, so it
    /// ignores Unity time scaling and system clock changes and may be read from any thread.
    /// </summary>
    public class Clock : IClock
    {
        private static readonly Stopwatch SinceStart = Stopwatch.StartNew();

        public static readonly IClock ClockInstance = new Clock();

        private Clock()
        {
        }

        public static TimeSpan Now => SinceStart.Elapsed;

        TimeSpan IClock.Now => Now;

        /// <summary>
        /// Seconds from the given Now value until now.
        /// </summary>
        public static double SecondsSince(TimeSpan timestamp)
        {
            return (Now - timestamp).TotalSeconds;
        }
    }
}
