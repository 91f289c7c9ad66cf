/*
 * Turns the loose values of a parsed JSON tree into typed values for response parsing, and turns
 * values into JSON text for requests. Every getter first looks the key up through GetValue, which
 * treats a null dictionary like a missing key. It then converts with one of the TryParse helpers,
 * which accept numbers, booleans and numeric strings interchangeably. Only ParseLong and ParseBool
 * throw when a value does not convert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using fastJSON;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Reads values out of what fastJSON's JSON.Parse gives (objects as dictionaries, arrays as
    /// lists, integers as long, reals as double) and formats request parameters as JSON. A missing
    /// key, a null value or a value that does not convert gives the default.
    /// </summary>
    public static class JsonConvertor
    {
        /// <summary>
        /// Numbers are written with the invariant culture, so 1.5 gives "1.5" in any locale. A bool
        /// is not IFormattable, so it reaches its own case and gives lower-case "true". A nested
        /// object or array comes back as JSON text.
        /// </summary>
        public static string GetString(this IDictionary<string, object> json, string key, string defaultValue = null)
        {
            var value = GetValue(json, key);
            switch (value)
            {
                case null:
                    return defaultValue;
                case string s:
                    return s;
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                case bool b:
                    return b ? "true" : "false";
                default:
                    return JSON.ToJSON(value);
            }
        }

        /// <summary>
        /// Numbers and text work too: 0 or "0" give false, 2 or "true" give true, and "yes" gives
        /// the default.
        /// </summary>
        public static bool GetBool(IDictionary<string, object> json, string key, bool defaultValue = false)
        {
            return TryParseBool(GetValue(json, key), out var result) ? result : defaultValue;
        }

        /// <summary>
        /// A fraction is cut toward zero, so 2.9 and "2.9" both give 2, and true gives 1.
        /// </summary>
        public static int GetInt(IDictionary<string, object> json, string key, int defaultValue = 0)
        {
            return TryParseLong(GetValue(json, key), out var result) ? (int)result : defaultValue;
        }

        /// <summary>
        /// Unlike GetInt, a missing key, a JSON null or a value that is not a number gives null, so
        /// callers can tell an absent value from 0.
        /// </summary>
        public static int? GetIntNullable(IDictionary<string, object> json, string key)
        {
            return TryParseLong(GetValue(json, key), out var result) ? (int)result : (int?)null;
        }

        /// <summary>
        /// There is no default parameter here; anything that does not convert gives 0.
        /// </summary>
        public static long GetLong(IDictionary<string, object> json, string key)
        {
            return TryParseLong(GetValue(json, key), out var result) ? result : 0L;
        }

        /// <summary>
        /// Text is parsed with the invariant culture, so "1.5" works while "1,5" gives the default.
        /// Booleans also give the default here, unlike in GetInt.
        /// </summary>
        public static float GetFloat(IDictionary<string, object> json, string key, float defaultValue = 0f)
        {
            return TryParseDouble(GetValue(json, key), out var result) ? (float)result : defaultValue;
        }

        /// <summary>
        /// An ISO 8601 text (without a zone taken as UTC) or Unix seconds; DateTime.MinValue when
        /// missing.
        /// </summary>
        public static DateTime GetDateTimeUtc(IDictionary<string, object> json, string key)
        {
            var value = GetValue(json, key);
            // Text with an offset is converted to UTC; text without one is taken as already UTC
            // and kept as it is.
            if (value is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date))
            {
                return date;
            }

            // Text that fails the date parse is never read as seconds; only real numbers are.
            // Fractions are kept, so 1.5 gives one and a half seconds after the epoch.
            if (!(value is string) && TryParseDouble(value, out var seconds))
            {
                return DateTime.UnixEpoch.AddSeconds(seconds);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Gives null when the value is missing or is not an object, for example an array or a
        /// string.
        /// </summary>
        public static IDictionary<string, object> GetJsonObject(this IDictionary<string, object> json, string key)
        {
            return GetValue(json, key) as IDictionary<string, object>;
        }

        public static IList<object> GetJsonArray(IDictionary<string, object> json, string key)
        {
            return GetValue(json, key) as IList<object>;
        }

        /// <summary>
        /// Parses each object of the array; entries that are not objects are skipped, and entries
        /// the parser returns null for are left out.
        /// </summary>
        public static List<T> ParseList<T>(this IEnumerable<object> json, Func<IDictionary<string, object>, T> parse)
        {
            // A null sequence gives null, while an empty array gives an empty list.
            if (json == null)
            {
                return null;
            }

            return json.OfType<IDictionary<string, object>>()
                .Select(parse)
                .Where(item => item != null)
                .ToList();
        }

        /// <summary>
        /// Follows the same rules as GetLong, but a failure throws FormatException instead of
        /// giving 0, for example for "abc" or null.
        /// </summary>
        public static long ParseLong(object value)
        {
            if (!TryParseLong(value, out var result))
            {
                throw new FormatException($"Not an integer: {value}");
            }

            return result;
        }

        public static bool ParseBool(object value)
        {
            if (!TryParseBool(value, out var result))
            {
                throw new FormatException($"Not a boolean: {value}");
            }

            return result;
        }

        /// <summary>
        /// The value as JSON, e.g. 12 as 12 and a text as a quoted, escaped string.
        /// </summary>
        public static string Format(this object value)
        {
            return JSON.ToJSON(value);
        }

        /// <summary>
        /// The sequence is copied into a list first, so a lazy query runs once and is written as a
        /// JSON array.
        /// </summary>
        public static string FormatArray<T>(IEnumerable<T> values)
        {
            return JSON.ToJSON(values.ToList());
        }

        private static object GetValue(IDictionary<string, object> json, string key)
        {
            // Because a null dictionary behaves like a missing key, a chain such as
            // json.GetJsonObject("a").GetString("b") gives the default when "a" is absent.
            if (json == null || !json.TryGetValue(key, out var value))
            {
                return null;
            }

            return value;
        }

        private static bool TryParseLong(object value, out long result)
        {
            switch (value)
            {
                case long l:
                    result = l;
                    return true;
                case int i:
                    result = i;
                    return true;
                case double d:
                    // The cast cuts toward zero, so -2.7 gives -2.
                    result = (long)d;
                    return true;
                case bool b:
                    result = b ? 1 : 0;
                    return true;
                case string s:
                    // Integer text is tried first so that large values keep full precision; only
                    // then is float text accepted, for example "1e3", which gives 1000.
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    {
                        return true;
                    }

                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                    {
                        result = (long)parsed;
                        return true;
                    }

                    return false;
                default:
                    result = 0;
                    return false;
            }
        }

        private static bool TryParseDouble(object value, out double result)
        {
            switch (value)
            {
                case double d:
                    result = d;
                    return true;
                case long l:
                    result = l;
                    return true;
                case int i:
                    result = i;
                    return true;
                case float f:
                    result = f;
                    return true;
                case string s:
                    // There is no bool case here, so GetFloat and GetDateTimeUtc treat true and
                    // false as not convertible.
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
                default:
                    result = 0;
                    return false;
            }
        }

        private static bool TryParseBool(object value, out bool result)
        {
            switch (value)
            {
                case bool b:
                    result = b;
                    return true;
                case long l:
                    result = l != 0;
                    return true;
                case int i:
                    result = i != 0;
                    return true;
                case double d:
                    result = d != 0;
                    return true;
                case string s:
                    // bool.TryParse accepts "true" and "false" in any case. Other text must be an
                    // integer, so the text "1.0" is not a boolean, while the number 1.0 is.
                    if (bool.TryParse(s, out result))
                    {
                        return true;
                    }

                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                    {
                        result = number != 0;
                        return true;
                    }

                    return false;
                default:
                    result = false;
                    return false;
            }
        }
    }
}
