/*
 * Adds ForEach, which calls the action on each item of any sequence, in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace PeldaRia.Utils
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
