// Stand-in for AiUnity's collection extensions: emptiness test and ForEach on any sequence.
using System;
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

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
