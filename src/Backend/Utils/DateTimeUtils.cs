using System;
using System.Globalization;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// The app's wall clock (UTC) and the date formats the API uses.
    /// </summary>
    public static class DateTimeUtils
    {
        private const string DateFormat = "yyyy-MM-dd";

        private const string ActivityRecordDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static DateTime Now => DateTime.UtcNow;

        /// <summary>
        /// Whole seconds since the Unix epoch.
        /// </summary>
        public static long UnixTimestamp => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Seconds since the Unix epoch, with the fraction.
        /// </summary>
        public static double UnixTime => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

        /// <summary>
        /// Null when the text is null or does not match the format.
        /// </summary>
        public static DateTime? SafeParseExact(string s, string format, IFormatProvider provider, DateTimeStyles style)
        {
            if (s == null)
            {
                return null;
            }

            return DateTime.TryParseExact(s, format, provider, style, out var result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// The date part as yyyy-MM-dd; a local time is turned into UTC first.
        /// </summary>
        public static string FormatDateUtc(DateTime date)
        {
            var utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
            return utc.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a yyyy-MM-dd date as a UTC date; throws FormatException for other text.
        /// </summary>
        public static DateTime ParseDate(string date)
        {
            return DateTime.ParseExact(date, DateFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static string FormatActivityRecordDateTimeUtc(DateTime dateTimeUtc)
        {
            var utc = dateTimeUtc.Kind == DateTimeKind.Local ? dateTimeUtc.ToUniversalTime() : dateTimeUtc;
            return utc.ToString(ActivityRecordDateTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
