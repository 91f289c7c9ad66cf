using System.Collections.Generic;

namespace PeldaRia.Utils
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Called in static form. It is not an extension method, so that dictionary.GetValueOrDefault
        /// calls in files importing this namespace keep resolving to the framework's own method.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
