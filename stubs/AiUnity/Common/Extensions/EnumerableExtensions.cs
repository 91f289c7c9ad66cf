// Stand-in for AiUnity's collection extensions: emptiness test of any sequence.
using System.Collections.Generic;
using System.Linq;

namespace AiUnity.Common.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
