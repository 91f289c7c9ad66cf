// Part of the AiUnity logging stand-in: maps AiUnity levels to NLog levels and back (Assert goes to Fatal).
using System.Collections.Generic;
using AiUnity.Common.Log;
using NLogLevel = NLog.LogLevel;

namespace AiUnity.NLog.Core
{
    internal static class LogLevelMap
    {
        private static readonly Dictionary<LogLevels, NLogLevel> ToNLogLevels = new Dictionary<LogLevels, NLogLevel>
        {
            { LogLevels.Trace, NLogLevel.Trace },
            { LogLevels.Debug, NLogLevel.Debug },
            { LogLevels.Info, NLogLevel.Info },
            { LogLevels.Warn, NLogLevel.Warn },
            { LogLevels.Error, NLogLevel.Error },
            { LogLevels.Fatal, NLogLevel.Fatal },
            { LogLevels.Assert, NLogLevel.Fatal }
        };

        public static NLogLevel ToNLog(LogLevels level)
        {
            return ToNLogLevels.TryGetValue(level, out var nlogLevel) ? nlogLevel : NLogLevel.Off;
        }

        // Every NLog level that the given flags enable.
        public static IEnumerable<NLogLevel> ToNLogAll(LogLevels levels)
        {
            foreach (var pair in ToNLogLevels)
            {
                if ((levels & pair.Key) != 0)
                {
                    yield return pair.Value;
                }
            }
        }

        public static LogLevels FromNLog(NLogLevel level)
        {
            foreach (var pair in ToNLogLevels)
            {
                if (pair.Value == level)
                {
                    return pair.Key;
                }
            }

            return 0;
        }
    }
}
