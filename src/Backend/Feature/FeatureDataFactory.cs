/*
 * Turns a list of feature names into a sorted set of FeatureFlag values. A null list gives an
 * empty set, and each name that does not convert, or that converts to FeatureFlag.Unknown, is
 * logged at debug level and skipped.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Feature
{
    public static class FeatureDataFactory
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(FeatureDataFactory));

        /// <summary>
        /// Names are matched without regard to case; names that this version does not know are
        /// left out.
        /// </summary>
        public static SortedSet<FeatureFlag> ParseFeatures(List<string> names)
        {
            var flags = new SortedSet<FeatureFlag>();
            if (names == null)
            {
                return flags;
            }

            foreach (var name in names)
            {
                // Unknown is rejected even when a name spells it, so it never enters the set;
                // duplicate names collapse into one entry because the result is a set.
                if (EnumUtils<FeatureFlag>.TryConvert(name, out var flag, true) && flag != FeatureFlag.Unknown)
                {
                    flags.Add(flag);
                }
                else
                {
                    log.Debug($"Unknown feature flag: {name}");
                }
            }

            return flags;
        }
    }
}
