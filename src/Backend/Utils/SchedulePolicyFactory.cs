using System;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// The clock choice decides whether intervals follow the app's Clock or wall-clock DateTime;
    /// both produce whole seconds.
    /// </summary>
    public static class SchedulePolicyFactory
    {
        /// <summary>
        /// Should be almost always used for synchronizations, ect. that are based on event bus event rate
        /// </summary>
        public static SchedulePolicyAsync ClockSchedulePolicyAsync(int repeatInterval,
            Func<CancellationToken, Task<ScheduledActionResult>> scheduledFunc)
        {
            // The cast truncates fractional seconds, so an interval of 1 can fire anywhere from
            // just over 0 to 1 real second after the last run.
            return new SchedulePolicyAsync(repeatInterval, () => (long) Clock.Now.TotalSeconds, scheduledFunc);
        }

        /// <summary>
        /// Use for real time scheduling.
        /// </summary>
        public static SchedulePolicyAsync DateTimeSchedulePolicyAsync(int repeatInterval,
            Func<CancellationToken, Task<ScheduledActionResult>> scheduledFunc)
        {
            // Ticks are 100 ns units, so dividing by TicksPerSecond gives whole seconds, matching
            // the unit the checker expects.
            return new SchedulePolicyAsync(repeatInterval, () => DateTimeUtils.Now.Ticks / TimeSpan.TicksPerSecond, scheduledFunc);
        }

        /// <summary>
        /// Should be almost always used for synchronizations, ect. that are based on event bus event rate
        /// </summary>
        public static SchedulePolicySync ClockSchedulePolicySync(int repeatInterval, Func<ScheduledActionResult> scheduledFunc)
        {
            // This is the sync version of ClockSchedulePolicyAsync and uses the same
            // truncated-seconds clock.
            return new SchedulePolicySync(repeatInterval, () => (long) Clock.Now.TotalSeconds, scheduledFunc);
        }

        /// <summary>
        /// Use for real time scheduling.
        /// </summary>
        public static SchedulePolicySync DateTimeSchedulePolicySync(int repeatInterval, Func<ScheduledActionResult> scheduledFunc)
        {
            // This is the sync version of DateTimeSchedulePolicyAsync and uses the same wall-clock
            // seconds.
            return new SchedulePolicySync(repeatInterval, () => DateTimeUtils.Now.Ticks / TimeSpan.TicksPerSecond, scheduledFunc);
        }
    }
}
