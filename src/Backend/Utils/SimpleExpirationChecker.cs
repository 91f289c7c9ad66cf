/*
 * Tracks the single moment, in seconds, at or after which a timer counts as expired. It compares
 * later times against that moment and can reset it from a given "now", either with the fixed
 * interval or with a one-off custom interval.
 */
namespace Sydenor.Backend.Utils
{
    public class SimpleExpirationChecker
    {
        private long expiresAt;

        private readonly int expirationInterval;

        public SimpleExpirationChecker(int expirationInterval, int lastAction = int.MinValue)
        {
            this.expirationInterval = expirationInterval;
            // By default this is int.MinValue plus the interval; with an interval of 60 that gives
            // -2147483588, so any non-negative time is already expired.
            expiresAt = lastAction + expirationInterval;
        }

        public bool IsExpiredAt(long timeSeconds)
        {
            return timeSeconds >= expiresAt;
        }

        /// <summary>
        /// Forcefully expires timer
        /// </summary>
        public void SetExpired()
        {
            expiresAt = int.MinValue;
        }

        /// <summary>
        /// Timer will start from zero (timeNowSeconds);
        /// </summary>
        /// <param name="timeNowSeconds"></param>
        /// <param name="customInterval"></param>
        public void SetTimestamp(long timeNowSeconds, int customInterval = ScheduledActionResult.InvalidCustomScheduleInterval)
        {
            // With now = 1000 and an interval of 60, a custom value of -1 gives 1060, 30 gives
            // 1030, and 0 gives 1000, which counts as expired in that same second.
            expiresAt =  customInterval < 0 ? timeNowSeconds + expirationInterval : timeNowSeconds + customInterval;
        }
    }
}
