using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Checks and conversions for the values of enum T. A value counts as valid when it is
    /// declared, or for a [Flags] enum when it is made only of declared bits.
    /// </summary>
    public static class EnumUtils<T> where T : struct, Enum
    {
        private static readonly bool IsFlags = typeof(T).IsDefined(typeof(FlagsAttribute), false);

        private static readonly ulong AllFlagBits =
            Enum.GetValues<T>().Aggregate(0UL, (bits, value) => bits | ToBits(value));

        /// <summary>
        /// A new list of the declared values, in the order of their numbers.
        /// </summary>
        public static List<T> GetValues()
        {
            return Enum.GetValues<T>().ToList();
        }

        public static bool IsDefined(T value)
        {
            if (Enum.IsDefined(typeof(T), value))
            {
                return true;
            }

            return IsFlags && (ToBits(value) & ~AllFlagBits) == 0;
        }

        /// <summary>
        /// Whether a raw number (such as one read from a device) is a value of T.
        /// </summary>
        public static bool IsDefined(long rawValue)
        {
            if (IsFlags)
            {
                return rawValue >= 0 && ((ulong)rawValue & ~AllFlagBits) == 0;
            }

            return Enum.GetValues<T>().Any(value => Convert.ToInt64(value) == rawValue);
        }

        /// <summary>
        /// Parses a name (or a comma-separated list of names for a [Flags] enum) or a number.
        /// Fails for null, blank text and values that are not valid.
        /// </summary>
        public static bool TryConvert(string value, out T result, bool ignoreCase)
        {
            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), ignoreCase, out result) && IsDefined(result))
            {
                return true;
            }

            result = default;
            return false;
        }

        /// <summary>
        /// Converts a T, a name or a whole number to T. Fails when the value is none of these or
        /// is not valid.
        /// </summary>
        public static bool TryConvert(object value, out T result)
        {
            switch (value)
            {
                case T enumValue when IsDefined(enumValue):
                    result = enumValue;
                    return true;
                case string name:
                    return TryConvert(name, out result, false);
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                    var number = Convert.ToInt64(value);
                    if (IsDefined(number))
                    {
                        result = (T)Enum.ToObject(typeof(T), number);
                        return true;
                    }

                    break;
            }

            result = default;
            return false;
        }

        /// <summary>
        /// The value's [EnumMember] value, else its [Description], else its name.
        /// </summary>
        public static string GetDescriptionFromEnumValue(T value)
        {
            var name = value.ToString();
            var field = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                return name;
            }

            var enumMember = field.GetCustomAttribute<EnumMemberAttribute>();
            if (enumMember?.Value != null)
            {
                return enumMember.Value;
            }

            return field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        private static ulong ToBits(T value)
        {
            return unchecked((ulong)Convert.ToInt64(value));
        }
    }
}
