// Stand-in for AiUnity's LogEventInfo: an NLog event that also carries its AiUnity level.
using System;
using AiUnity.Common.Log;

namespace AiUnity.NLog.Core
{
    public class LogEventInfo : global::NLog.LogEventInfo
    {
        internal LogEventInfo(LogLevels level, string loggerName, string message, object[] parameters, Exception exception)
            : base(LogLevelMap.ToNLog(level), loggerName, null, message, parameters, exception)
        {
            Level = level;
        }

        public new LogLevels Level { get; }

        // The stand-in's view of an event that NLog made itself (for example the empty event it renders file names with).
        internal static LogEventInfo From(global::NLog.LogEventInfo logEvent)
        {
            if (logEvent is LogEventInfo own)
            {
                return own;
            }

            var copy = new LogEventInfo(LogLevelMap.FromNLog(logEvent.Level), logEvent.LoggerName, logEvent.Message, logEvent.Parameters, logEvent.Exception)
            {
                TimeStamp = logEvent.TimeStamp
            };
            if (logEvent.HasStackTrace)
            {
                copy.SetStackTrace(logEvent.StackTrace);
            }

            return copy;
        }
    }
}
