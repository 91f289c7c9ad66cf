using System.Collections.Generic;

namespace PeldaRia.Utils
{
    public static class ListExtensions
    {
        /// <summary>
        /// The item before index, or default when index is the first position or outside the list
        /// (e.g. -1 for an item that was not found).
        /// </summary>
        public static T GetPrevious<T>(this IList<T> list, int index)
        {
            if (list == null || index < 1 || index > list.Count)
            {
                return default;
            }

            return list[index - 1];
        }
    }
}
