using System.Collections.Generic;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Local ids of activities waiting for their import, in order, each once. After a failed
    /// import the next one waits, 4 s and doubling up to about 4 min, until an import succeeds.
    /// Thread-safe.
    /// </summary>
    public class ActivityImportQueue
    {
        private const int RetryMinExponent = 2;
        private const int RetryMaxExponent = 8;

        private readonly List<int> queue = new List<int>();
        private readonly object queueLock = new object();

        /// <summary>
        /// Null while no import has failed since the last success.
        /// </summary>
        private ExpRetryCheck retryCheck;

        public void Enqueue(int localId)
        {
            lock (queueLock)
            {
                if (!queue.Contains(localId))
                {
                    queue.Add(localId);
                }
            }
        }

        public void Remove(int localId)
        {
            lock (queueLock)
            {
                queue.Remove(localId);
            }
        }

        /// <summary>
        /// The first waiting local id, taken off the queue; -1 when the queue is empty or a retry
        /// is not due yet.
        /// </summary>
        public int CheckAndDequeue()
        {
            lock (queueLock)
            {
                if (queue.Count == 0)
                {
                    return -1;
                }

                if (retryCheck != null && !retryCheck.CheckRetry())
                {
                    return -1;
                }

                var localId = queue[0];
                queue.RemoveAt(0);
                return localId;
            }
        }

        public void SetFailed()
        {
            lock (queueLock)
            {
                retryCheck ??= new ExpRetryCheck(RetryMinExponent, RetryMaxExponent, true);
            }
        }

        public void ResetCheck()
        {
            lock (queueLock)
            {
                retryCheck = null;
            }
        }
    }
}
