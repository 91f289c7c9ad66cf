using System;
using System.Globalization;
using System.IO;

namespace PeldaRia.Utils
{
    public static class StringUtils
    {
        private const int DefaultMaxLength = 1000;

        /// <summary>
        /// Text of a value for output: empty for null, culture-invariant for numbers and dates.
        /// </summary>
        public static string ToString(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public static string EmptyToNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The first maxLength characters, or the whole string when it is shorter; null stays null.
        /// </summary>
        public static string SubstringMax(this string value, int maxLength = DefaultMaxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Turns both '\' and '/' into this platform's directory separator.
        /// </summary>
        public static string ReplaceDirSeparator(this string path)
        {
            return path?.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
