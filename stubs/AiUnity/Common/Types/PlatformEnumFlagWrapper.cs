// Stand-in for AiUnity's PlatformEnumFlagWrapper: a set of platforms parsed from text ("Everything" or names split by , or |).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AiUnity.Common.Types
{
    public class PlatformEnumFlagWrapper<T> : IPlatformEnumFlagWrapper where T : struct, Enum
    {
        private readonly HashSet<string> names;

        public PlatformEnumFlagWrapper(string text)
        {
            var parts = (text ?? string.Empty).Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim());
            names = parts.Contains("Everything")
                ? new HashSet<string>(Enum.GetNames<T>())
                : new HashSet<string>(parts.Where(p => Enum.IsDefined(typeof(T), p)));
        }

        public bool Contains(string platformName)
        {
            return names.Contains(platformName);
        }

        public static explicit operator PlatformEnumFlagWrapper<T>(string text)
        {
            return new PlatformEnumFlagWrapper<T>(text);
        }
    }
}
