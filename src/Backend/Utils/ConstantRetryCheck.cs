using System;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Allows tries from a start time on, then one per step. Inactive until Activate and after
    /// Stop.
    /// </summary>
    public class ConstantRetryCheck
    {
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        private readonly object checkLock = new object();

        private bool active;

        private TimeSpan step;

        private DateTime nextRetry;

        public ConstantRetryCheck(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
        }

        public void Activate(TimeSpan stepSize, DateTime firstRetry)
        {
            lock (checkLock)
            {
                step = stepSize;
                nextRetry = firstRetry;
                active = true;
            }
        }

        public void Stop()
        {
            lock (checkLock)
            {
                active = false;
            }
        }

        /// <summary>
        /// True when active and the next try time has come; the following try is then one step
        /// later.
        /// </summary>
        public bool CheckRetry()
        {
            lock (checkLock)
            {
                if (!active)
                {
                    return false;
                }

                var now = currentDateTimeProvider.GetNow();
                if (now < nextRetry)
                {
                    return false;
                }

                nextRetry = now + step;
                return true;
            }
        }
    }
}
