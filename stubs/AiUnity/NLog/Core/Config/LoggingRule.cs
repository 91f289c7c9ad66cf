// Stand-in for AiUnity's LoggingRule: which loggers, levels and platforms go to a target; becomes an NLog rule.
using System.Text.RegularExpressions;
using AiUnity.Common.Log;
using AiUnity.Common.Types;
using AiUnity.NLog.Core.Targets;
using NLogRule = NLog.Config.LoggingRule;

namespace AiUnity.NLog.Core.Config
{
    public class LoggingRule
    {
        // The engine stand-in reports this platform.
        private const string CurrentPlatform = "WindowsPlayer";

        private readonly string loggerNamePattern;
        private readonly string namespacePattern;
        private readonly LogLevels levels;

        public LoggingRule(string loggerNamePattern, string namespacePattern, LogLevels levels, Target target)
        {
            this.loggerNamePattern = loggerNamePattern;
            this.namespacePattern = namespacePattern;
            this.levels = levels;
            Target = target;
        }

        public Target Target { get; }

        // Null means every platform.
        public IPlatformEnumFlagWrapper TargetPlatforms { get; set; }

        /// <summary>
        /// The platform is fixed, so a rule limited to other platforms never applies in this stub,
        /// whatever machine runs it, while the real rule checks the running platform.
        /// </summary>
        internal bool AppliesHere => TargetPlatforms == null || TargetPlatforms.Contains(CurrentPlatform);

        internal NLogRule ToNLog(global::NLog.Targets.Target nlogTarget)
        {
            var rule = new NLogRule(loggerNamePattern, nlogTarget);
            foreach (var level in LogLevelMap.ToNLogAll(levels))
            {
                rule.EnableLoggingForLevel(level);
            }

            if (!string.IsNullOrEmpty(namespacePattern) && namespacePattern != "*")
            {
                // The namespace is the logger name up to its last dot.
                var regex = new Regex("^" + Regex.Escape(namespacePattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
                rule.Filters.Add(new global::NLog.Filters.WhenMethodFilter(logEvent =>
                {
                    var name = logEvent.LoggerName ?? string.Empty;
                    var dot = name.LastIndexOf('.');
                    return regex.IsMatch(dot < 0 ? string.Empty : name.Substring(0, dot))
                        ? global::NLog.Filters.FilterResult.Log
                        : global::NLog.Filters.FilterResult.Ignore;
                }));
            }

            return rule;
        }
    }
}
