// Stand-in for AiUnity's Target: a log destination; NLog delivers events to it through an NLog target.
namespace AiUnity.NLog.Core.Targets
{
    public abstract class Target
    {
        public string Name { get; set; }

        protected virtual void Write(LogEventInfo logEvent)
        {
        }

        internal void WriteEvent(LogEventInfo logEvent)
        {
            Write(logEvent);
        }

        // The NLog target that stands for this one in NLog's configuration.
        internal virtual global::NLog.Targets.Target ToNLog()
        {
            return new NLogTargetAdapter(this);
        }
    }
}
