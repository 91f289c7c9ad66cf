// Stand-in for AiUnity's NLogger: hands on to an NLog logger.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AiUnity.Common.Log;
using AiUnity.NLog.Core.Config;

namespace AiUnity.NLog.Core
{
    public class NLogger
    {
        private readonly global::NLog.Logger logger;
        private readonly HashSet<int> loggedOnce = new HashSet<int>();

        internal NLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        public bool IsDebugEnabled => logger.IsDebugEnabled;

        public bool IsInfoEnabled => logger.IsInfoEnabled;

        // This logger the first time it is asked with these objects, null every later time.
        public NLogger Once(params object[] objects)
        {
            var hash = 17;
            foreach (var item in objects ?? Array.Empty<object>())
            {
                hash = unchecked(hash * 31 + (item?.GetHashCode() ?? 0));
            }

            lock (loggedOnce)
            {
                return loggedOnce.Add(hash) ? this : null;
            }
        }

        public void Debug(string message, params object[] args)
        {
            Write(LogLevels.Debug, null, message, args);
        }

        public void Debug(Exception exception, string message, params object[] args)
        {
            Write(LogLevels.Debug, exception, message, args);
        }

        public void Info(string message, params object[] args)
        {
            Write(LogLevels.Info, null, message, args);
        }

        public void Info(Exception exception, string message, params object[] args)
        {
            Write(LogLevels.Info, exception, message, args);
        }

        public void Warn(string message, params object[] args)
        {
            Write(LogLevels.Warn, null, message, args);
        }

        public void Warn(Exception exception, string message, params object[] args)
        {
            Write(LogLevels.Warn, exception, message, args);
        }

        public void Warn(string message, Exception exception)
        {
            Write(LogLevels.Warn, exception, message, null);
        }

        public void Error(string message, params object[] args)
        {
            Write(LogLevels.Error, null, message, args);
        }

        public void Error(Exception exception, string message, params object[] args)
        {
            Write(LogLevels.Error, exception, message, args);
        }

        public void Fatal(string message, params object[] args)
        {
            Write(LogLevels.Fatal, null, message, args);
        }

        public void Fatal(Exception exception, string message, params object[] args)
        {
            Write(LogLevels.Fatal, exception, message, args);
        }

        private void Write(LogLevels level, Exception exception, string message, object[] args)
        {
            if (!logger.IsEnabled(LogLevelMap.ToNLog(level)))
            {
                return;
            }

            var logEvent = new LogEventInfo(level, logger.Name, message, args != null && args.Length > 0 ? args : null, exception);
            var usage = NLogManager.Instance.StackTraceUsage;
            if (usage != StackTraceUsage.None)
            {
                // The trace starts at the user's frame: the first one outside this class.
                var needFileInfo = usage == StackTraceUsage.WithSource;
                var frames = new StackTrace(false).GetFrames();
                var userFrame = 0;
                while (userFrame < frames.Length - 1 && frames[userFrame].GetMethod()?.DeclaringType == typeof(NLogger))
                {
                    userFrame++;
                }

                logEvent.SetStackTrace(new StackTrace(userFrame, needFileInfo));
            }

            logger.Log(typeof(NLogger), logEvent);
        }
    }
}
