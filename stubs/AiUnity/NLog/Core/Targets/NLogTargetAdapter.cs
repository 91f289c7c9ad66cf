// Part of the AiUnity logging stand-in: the NLog target that passes NLog's events on to a stand-in target's Write.
using System;
using AiUnity.Common.InternalLog;

namespace AiUnity.NLog.Core.Targets
{
    internal class NLogTargetAdapter : global::NLog.Targets.TargetWithLayout
    {
        private readonly Target target;
        private readonly object writeLock = new object();

        public NLogTargetAdapter(Target target)
        {
            this.target = target;
            Name = target.Name;
            // NLog reads the layout to learn what each event must carry (such as a call site).
            var layout = (target as TargetWithLayout)?.Layout?.ToNLog();
            if (layout != null)
            {
                Layout = layout;
            }
        }

        // Written under the adapter's own lock rather than NLog's: a target's write may create a
        // logger, which takes the factory's lock that a new configuration holds while it closes
        // this target.
        protected override void WriteAsyncThreadSafe(global::NLog.Common.AsyncLogEventInfo logEvent)
        {
            lock (writeLock)
            {
                Write(logEvent);
            }
        }

        protected override void Write(global::NLog.LogEventInfo logEvent)
        {
            try
            {
                target.WriteEvent(LogEventInfo.From(logEvent));
            }
            catch (Exception e)
            {
                CommonInternalLogger.Error(e, "Target " + target.Name + " failed to write");
                throw;
            }
        }
    }
}
