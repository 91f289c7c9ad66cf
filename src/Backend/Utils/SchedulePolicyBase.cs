/*
 * Decides when a scheduled function may run, based on a clock that returns whole seconds.
 * ShouldRun is true only when no run is in progress and the expiration checker reports the
 * interval as passed at the clock's current value. ScheduleNextRun restarts the wait from the
 * current clock value. ScheduleNotRun pushes expiry out to int.MaxValue seconds.
 */
using System;

namespace Sydenor.Backend.Utils
{
    public abstract class SchedulePolicyBase<TFunc>
    {
        private readonly Func<long> clockSource;
        protected readonly TFunc ScheduledFunc;

        private readonly SimpleExpirationChecker expirationChecker;

        protected bool ActionInProgress { get; set; }


        protected SchedulePolicyBase(int repeatInterval, Func<long> clockSource, TFunc scheduledFunc)
        {
            // Zero or negative intervals are rejected here, so the checker's default interval is
            // always at least one second.
            if (repeatInterval <= 0)
            {
                throw new ArgumentException("Interval must be positive integer.", nameof(repeatInterval));
            }

            this.clockSource = clockSource;
            ScheduledFunc = scheduledFunc;

            // No last-action time is passed, so the checker starts from int.MinValue and the first
            // ShouldRun call succeeds at any ordinary clock value.
            expirationChecker = new SimpleExpirationChecker(repeatInterval);
        }

        protected bool ShouldRun()
        {
            return !ActionInProgress && expirationChecker.IsExpiredAt(clockSource());
        }

        public void ScheduleNextRun(int customSchedule = ScheduledActionResult.InvalidCustomScheduleInterval)
        {
            expirationChecker.SetTimestamp(clockSource(), customSchedule);
        }

        public void ScheduleNotRun()
        {
            // The custom interval is 0, which is not negative, so expiry becomes int.MaxValue plus
            // 0; ShouldRun stays false until ScheduleNextRun is called again or the clock reaches
            // that value.
            expirationChecker.SetTimestamp(int.MaxValue, 0);
        }
    }
}
