// Stand-in for AiUnity's LoggingConfiguration: named targets and rules; InitializeAll hands them to NLog.
using System.Collections.Generic;
using AiUnity.NLog.Core.Targets;
using NLogConfiguration = NLog.Config.LoggingConfiguration;

namespace AiUnity.NLog.Core.Config
{
    public class LoggingConfiguration
    {
        private readonly NLogManager manager;
        private readonly Dictionary<string, Target> targets = new Dictionary<string, Target>();

        internal LoggingConfiguration(NLogManager manager)
        {
            this.manager = manager;
        }

        public IList<LoggingRule> LoggingRules { get; } = new List<LoggingRule>();

        internal IEnumerable<Target> Targets => targets.Values;

        public void AddTarget(string name, Target target)
        {
            target.Name = name;
            targets[name] = target;
        }

        public void InitializeAll()
        {
            manager.Apply(this);
        }

        // A fresh NLog configuration: one NLog target per target, one NLog rule per rule that applies here. It reads copies,
        // because the program may add a rule on another thread meanwhile.
        internal NLogConfiguration ToNLog(global::NLog.LogFactory factory)
        {
            var config = new NLogConfiguration(factory);
            var nlogTargets = new Dictionary<Target, global::NLog.Targets.Target>();
            foreach (var pair in new List<KeyValuePair<string, Target>>(targets))
            {
                nlogTargets[pair.Value] = pair.Value.ToNLog();
                config.AddTarget(pair.Key, nlogTargets[pair.Value]);
            }

            foreach (var rule in new List<LoggingRule>(LoggingRules))
            {
                if (!rule.AppliesHere)
                {
                    continue;
                }

                if (!nlogTargets.TryGetValue(rule.Target, out var nlogTarget))
                {
                    nlogTarget = rule.Target.ToNLog();
                    nlogTargets[rule.Target] = nlogTarget;
                }

                config.LoggingRules.Add(rule.ToNLog(nlogTarget));
            }

            return config;
        }
    }
}
