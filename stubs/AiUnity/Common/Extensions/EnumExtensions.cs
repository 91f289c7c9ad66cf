// Stand-in for AiUnity's enum extensions: flag tests and the single flags a value holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AiUnity.Common.Extensions
{
    public static class EnumExtensions
    {
        public static bool Has<T>(this T value, T flag) where T : struct, Enum
        {
            return value.HasFlag(flag);
        }

        // The defined one-bit values set in value, in declaration order.
        public static IEnumerable<T> GetFlags<T>(this T value) where T : struct, Enum
        {
            return Enum.GetValues<T>().Where(flag =>
            {
                var bits = unchecked((ulong)Convert.ToInt64(flag));
                return bits != 0 && (bits & (bits - 1)) == 0 && value.HasFlag(flag);
            });
        }
    }
}
