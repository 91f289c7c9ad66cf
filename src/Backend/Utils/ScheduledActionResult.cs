/*
 * Holds the outcome a scheduled function returns: whether it succeeded, plus an optional delay in
 * seconds before the next run. The factory provides shared presets and builders for custom delays.
 */
namespace Sydenor.Backend.Utils
{
    public readonly struct ScheduledActionResult
    {
        public bool Succeeded { get; }
        public int CustomSchedule { get; }

        /// <summary>
        /// A sentinel for "no custom delay". SimpleExpirationChecker.SetTimestamp treats any
        /// negative value this way and falls back to the policy's repeat interval.
        /// </summary>
        public const int InvalidCustomScheduleInterval = -1;
        
        public ScheduledActionResult(bool result, int customScheduleInSeconds = InvalidCustomScheduleInterval)
        {
            Succeeded = result;
            CustomSchedule = customScheduleInSeconds;
        }
    }

    public static class ScheduledActionResultFactory
    {
        /// <summary>
        /// This action will not be called again never
        /// </summary>
        public static ScheduledActionResult SuccessfulStopScheduler { get; } = SuccessWithCustomSchedule(int.MaxValue);
        
        /// <summary>
        /// Both presets carry the sentinel delay, so the next run waits for the normal repeat
        /// interval whether the run succeeded or failed.
        /// </summary>
        public static ScheduledActionResult Successful { get; } = new ScheduledActionResult(true);
        public static ScheduledActionResult Failed { get; } = new ScheduledActionResult(false);

        public static ScheduledActionResult FailedWithCustomSchedule(int nextRunInSeconds)
        {
            return new ScheduledActionResult(false, nextRunInSeconds);
        }

        /// <summary>
        /// A delay of int.MaxValue is added to the current time as a long, so it cannot overflow;
        /// the run is pushed far beyond any realistic clock value.
        /// </summary>
        public static ScheduledActionResult SuccessWithCustomSchedule(int nextRunInSeconds)
        {
            return new ScheduledActionResult(true, nextRunInSeconds);
        }
    }
}
