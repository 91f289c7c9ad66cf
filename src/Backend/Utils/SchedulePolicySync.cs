using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Synchronous counterpart of SchedulePolicyAsync, with the same busy flag and rescheduling
    /// rules.
    /// </summary>
    public class SchedulePolicySync : SchedulePolicyBase<Func<ScheduledActionResult>>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public SchedulePolicySync(int repeatInterval, Func<long> clockSource, Func<ScheduledActionResult> scheduledFunc)
            : base(repeatInterval, clockSource, scheduledFunc)
        {
        }

        /// <summary>
        /// This function should set next schedule by ScheduleNextRun or ScheduleNotRun before any return because
        /// ActionInProgress must be always set to false before exiting this method.
        /// </summary>
        /// <returns>true if action calls was scheduled and was successful, false otherwise</returns>
        public bool RunIfScheduled()
        {
            if (!ShouldRun())
            {
                return false;
            }

            // The busy flag matters here only if ScheduledFunc calls RunIfScheduled again on the
            // same policy; such a nested call returns false.
            ActionInProgress = true;

            try
            {
                var result = ScheduledFunc();
                // The job's own CustomSchedule overrides the fixed interval for this one run only.
                ScheduleNextRun(result.CustomSchedule);
                ActionInProgress = false;
                return result.Succeeded;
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
