using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sydenor.Backend.Recombee
{
    public static partial class RecombeeUtils
    {
        /// <summary>
        /// Converts a property value of a recommendation (a JSON string, number, bool or array) to
        /// the type of the RecombeeItemData property: texts of an array for a string sequence, an
        /// ISO 8601 text for a date, the usual conversions otherwise. Null stays null.
        /// </summary>
        private static object ConvertType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type == typeof(IEnumerable<string>) && value is IEnumerable values && !(value is string))
            {
                return values.Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToList();
            }

            if (type == typeof(DateTime) && value is string text)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
