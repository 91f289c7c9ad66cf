/*
 * Data object for customer support contact details, mapped from JSON through DataMember names.
 * Extension methods parse the two time-of-day strings into UTC or local DateTime values.
 * LastUpdate has no DataMember; the CDN operation sets it after a fetch.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Common.Misc.CustomerCare
{
    public class CustomerCareContactData
    {
        [DataMember(Name = "whatsapp")]
        public string[] WhatsApp { get; set; }

        [DataMember(Name = "phone")]
        public string[] Phone { get; set; }
        
        /// <summary>
        /// A time of day in UTC, expected in the format ExpectedTimeFormat, such as "17:00:00".
        /// </summary>
        [DataMember(Name = "time_from")]
        public string UtcTimeFromString { get; set; }
        
        [DataMember(Name = "time_to")]
        public string UtcTimeToString { get; set; }

        [DataMember(Name = "day_from")]
        public DayOfWeek DayFrom { get; set; }
        
        [DataMember(Name = "day_to")]
        public DayOfWeek DayTo { get; set; }

        /// <summary>
        /// Set to DateTime.UtcNow by CustomerCareInfoDataCdnOperation. MiscApiManager adds the
        /// cache lifetime to it to compute expiry.
        /// </summary>
        public DateTime LastUpdate { get; set; }
    }

    public static class CustomerCareContactDataExtension
    {
        /// <summary>
        /// H is a 24-hour hour that allows one digit, so both "9:30:00" and "17:30:00" match, while
        /// "9:30" without seconds does not.
        /// </summary>
        private const string ExpectedTimeFormat = "H:mm:ss"; 

        /// <summary>
        /// Return UTC
        /// </summary>
        public static DateTime? GetUtcTimeFrom(this CustomerCareContactData thiz)
        {
            // AssumeUniversal together with AdjustToUniversal reads the string as UTC and keeps
            // the result in UTC.
            return DateTimeUtils.SafeParseExact(thiz.UtcTimeFromString, ExpectedTimeFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
        
        /// <summary>
        /// Return UTC
        /// </summary>
        public static DateTime? GetUtcTimeTo(this CustomerCareContactData thiz)
        {
            return DateTimeUtils.SafeParseExact(thiz.UtcTimeToString, ExpectedTimeFormat, 
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Parses the same way as GetUtcTimeFrom, then converts to the machine's time zone. For
        /// example, "8:00:00" in a UTC+2 zone gives 10:00.
        /// </summary>
        public static DateTime? GetLocalTimeFrom(this CustomerCareContactData thiz)
        {
            var timeFrom = DateTimeUtils.SafeParseExact(thiz.UtcTimeFromString, ExpectedTimeFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            // When SafeParseExact yields no value, null is returned instead of converting.
            if (!timeFrom.HasValue)
            {
                return null;
            }
            return timeFrom.Value.ToLocalTime();
        }
        
        public static DateTime? GetLocalTimeTo(this CustomerCareContactData thiz)
        {
            var timeTo = DateTimeUtils.SafeParseExact(thiz.UtcTimeToString, ExpectedTimeFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            if (!timeTo.HasValue)
            {
                return null;
            }
            return timeTo.Value.ToLocalTime();
        }
    }
}
