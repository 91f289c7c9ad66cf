using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Runs an async job at most once per interval, and never while a previous run is still
    /// awaiting.
    /// </summary>
    public class SchedulePolicyAsync : SchedulePolicyBase<Func<CancellationToken, Task<ScheduledActionResult>>>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public SchedulePolicyAsync(int repeatInterval, Func<long> clockSource,
            Func<CancellationToken, Task<ScheduledActionResult>> scheduledFunc) : base(repeatInterval, clockSource,
            scheduledFunc)
        {
        }

        /// <summary>
        /// This function should set next schedule by ScheduleNextRun or ScheduleNotRun before any return because
        /// ActionInProgress must be always set to false before exiting this method.
        /// </summary>
        /// <param name="token"></param>
        /// <returns>true if action calls was scheduled and was successful, false otherwise</returns>
        public async Task<bool> RunIfScheduled(CancellationToken token)
        {
            // This returns false both when the interval has not elapsed and when a run is in
            // progress, so overlapping calls from frame updates do nothing.
            if (!ShouldRun())
            {
                return false;
            }

            // Set before the first await so that any call made while the job is suspended sees the
            // job as busy.
            ActionInProgress = true;

            try
            {
                var result = await ScheduledFunc(token);
                // The next run is counted from the time the job finished, not from when it
                // started, so a slow job pushes its own next run back.
                ScheduleNextRun(result.CustomSchedule);
                ActionInProgress = false;
                return result.Succeeded;
            }
            catch (OperationCanceledException)
            {
                log.Info("Scheduled function " + ScheduledFunc.Method.Name + " was canceled!");
                //scheduler is scheduling almost every frame. In case of error / tasks are not caring, we need to wait longer.
                ScheduleNotRun();
                ActionInProgress = false;
                // The exception is rethrown after the flag is cleared, so callers still see the
                // cancellation and the policy is not left stuck as busy.
                throw;
            }
            catch (Exception e)
            {
                log.Error(e, "Scheduled function " + ScheduledFunc.Method.Name + " exception: " + e.Message);
                //scheduler is scheduling almost every frame. In case of error, we need to wait longer.
                ScheduleNotRun();
                ActionInProgress = false;
                throw;
            }
        }
    }
}
