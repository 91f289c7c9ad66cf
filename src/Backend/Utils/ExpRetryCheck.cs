using System;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Spaces out retries exponentially: after the n-th try the next one is allowed
    /// 2^(minExponent + n - 1) seconds later, the exponent capped at maxExponent. For example
    /// (2, 7) waits 4, 8, 16, ... up to 128 seconds.
    /// </summary>
    public class ExpRetryCheck
    {
        private readonly int minExponent;

        private readonly int maxExponent;

        private readonly object checkLock = new object();

        private DateTime nextRetry;

        /// <summary>
        /// With failed set the first try also waits 2^minExponent seconds.
        /// </summary>
        public ExpRetryCheck(int minExponent, int maxExponent, bool failed = false)
        {
            this.minExponent = minExponent;
            this.maxExponent = Math.Max(minExponent, maxExponent);
            nextRetry = failed ? DateTimeUtils.Now + GetDelay(minExponent) : DateTime.MinValue;
        }

        /// <summary>
        /// Tries made since the start or the last Reset.
        /// </summary>
        public int NumTries { get; private set; }

        /// <summary>
        /// True when a try is allowed now; the try is then counted and the next one is pushed
        /// back.
        /// </summary>
        public bool CheckRetry()
        {
            lock (checkLock)
            {
                var now = DateTimeUtils.Now;
                if (now < nextRetry)
                {
                    return false;
                }

                NumTries++;
                nextRetry = now + GetDelay(Math.Min(minExponent + NumTries - 1, maxExponent));
                return true;
            }
        }

        /// <summary>
        /// After a success: the next try is allowed at once and the delays start again.
        /// </summary>
        public void Reset()
        {
            lock (checkLock)
            {
                NumTries = 0;
                nextRetry = DateTime.MinValue;
            }
        }

        private static TimeSpan GetDelay(int exponent)
        {
            return TimeSpan.FromSeconds(Math.Pow(2, exponent));
        }
    }
}
