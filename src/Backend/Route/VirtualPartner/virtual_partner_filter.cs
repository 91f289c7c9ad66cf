/*
 * Turns free-text search input into a VirtualPartnerFilter with at most one criterion plus
 * optional ordering. Only the first space-separated token is classified, in this order: a token
 * with a Latin letter is a user name, then a time pattern, then a number read as watts per
 * kilogram. Any other token falls back to a user name search. GetOrder turns the enum choices into
 * the query strings that ApiOperationGetVirtualPartners sends.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class VirtualPartnerFilter
    {
        public string UserName { get; set; }
        public TimeSpan? Time { get; set; }
        public float? WattKg { get; set; }
        public VirtualPartnerOrderBy? OrderBy { get; set; }
        public VirtualPartnerOrderDirection? OrderDir { get; set; }

        /// <summary>
        /// An unset or unknown enum value gives a null string, and ApiOperationGetVirtualPartners
        /// then sends no ordering.
        /// </summary>
        public (string orderby, string orderdir) GetOrder()
        {
            var orderby = OrderBy switch
            {
                VirtualPartnerOrderBy.Wattkg => "wattkg",
                VirtualPartnerOrderBy.Time => "duration",
                _ => null,
            };
            var orderdir = OrderDir switch
            {
                VirtualPartnerOrderDirection.Ascending => "asc",
                VirtualPartnerOrderDirection.Descending => "desc",
                _ => null,
            };
            return (orderby, orderdir);
        }
    }

    /// <summary>
    ///     filter is a string separated by space; only its first part is used, as one of
    ///         - user name
    ///         - time
    ///         - number wattkg (FTP)
    ///     <example>
    ///         filter = "rider" => user filter
    ///         filter = "00:12:33" => time filter
    ///         filter = "3.5" => wattkg filter (FTP)
    ///     </example>
    /// </summary>
    public static class VirtualPartnerFilterHelper
    {
        // 8d 22h 33m 44.444 s
        private const string TimeSpanRegex = "(?:(?:(?<dd>0*[0-9]+)[.])?(?:(?<HH>0*[2][0-3]|0*[1][0-9]|0*[0-9])[:]))?(?<mm>(?<=:)0*[0-5]?[0-9]|0*[5-9]?[0-9](?=[:]))(?:[:](?<ss>0*[0-5]?[0-9](?:[.][0-9]{0,7})?))?";
        /// <summary>
        /// Matches a decimal with a dot or comma, such as "3,5" or ".5"; otherwise it matches the
        /// first run of digits.
        /// </summary>
        private const string FloatRegex = @"\d*[,.]\d+|(\d+)";
        // at least one alpha char
        private const string AlphaRegex = ".*[a-zA-Z]+";

        public static VirtualPartnerFilter Create(string filter, VirtualPartnerOrderBy orderBy, VirtualPartnerOrderDirection orderDir)
        {
            // Ordering is applied to every filter, including the empty one returned for blank
            // input.
            var vpFilter = Create(filter);
            vpFilter.OrderBy = orderBy;
            vpFilter.OrderDir = orderDir;
            return vpFilter;
        }

        public static VirtualPartnerFilter Create(string filter)
        {
            // Null, empty or whitespace input gives an empty filter, so the API receives only
            // routeid, paging and any ordering.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                // For "rider 3.5" only "rider" is used.
                string[] parts = filter.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)   // init model with first filter part - only valit
                {
                    return ParseFilter(parts[0]);
                }
            }

            return new VirtualPartnerFilter();
        }

        private static VirtualPartnerFilter ParseFilter(string filterValue)
        {
            var vpFilter = new VirtualPartnerFilter();

            if (string.IsNullOrWhiteSpace(filterValue))
                return vpFilter;

            // Letters are checked first, so a token like "rider1" never parses as a time or a
            // number.
            if (HasAlphaChar(filterValue))
            {
                vpFilter.UserName = filterValue;
                return vpFilter;
            }

            // Time is tried before wattkg, so "12:33" becomes a duration; "3.5" has no colon,
            // which the time pattern needs around the minutes, so it reaches ParseWattKg.
            vpFilter.Time = ParseTime(filterValue);
            if (vpFilter.Time != null)
                return vpFilter;

            vpFilter.WattKg = ParseWattKg(filterValue);
            if (vpFilter.WattKg != null)
                return vpFilter;

            // A token that is neither, such as "!!", still searches by name.
            vpFilter.UserName = filterValue;
            return vpFilter;
        }

        private static bool HasAlphaChar(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Only ASCII letters count, so a name written entirely in other scripts skips this
            // branch.
            var reg = new Regex(AlphaRegex);
            return reg.IsMatch(value);
        }

        internal static TimeSpan? ParseTime(string filterValue)
        {
            try
            {
                // Find matches.
                if (string.IsNullOrWhiteSpace(filterValue))
                    return null;

                var reg = new Regex(TimeSpanRegex);
                if (reg.IsMatch(filterValue))
                {
                    var matchItem = reg.Match(filterValue);
                    // For "12:33" the value becomes "0:12:33", which parses as 12 minutes 33
                    // seconds; without the prefix TimeSpan.Parse would read it as 12 hours 33
                    // minutes. "1:02:03" has three parts and is parsed as hours, minutes and
                    // seconds.
                    var value = matchItem.Value;
                    // Two parts without a day part are minutes and seconds.
                    if (value.Split(':').Length == 2 && !matchItem.Groups["dd"].Success)
                        value = "0:" + value;
                    // Any parse exception falls to the catch and yields null, so ParseFilter moves
                    // on to the next classifier.
                    return TimeSpan.Parse(value);
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        internal static float? ParseWattKg(string filterValue)
        {
            try
            {
                // Find matches.
                if (string.IsNullOrWhiteSpace(filterValue))
                    return null;

                var reg = new Regex(FloatRegex);
                if (reg.IsMatch(filterValue))
                {
                    var matchItem = reg.Match(filterValue);
                    // The match must cover most of the token: removing it must leave fewer
                    // characters than the match has. "3.5" leaves 0, which is less than 3, and is
                    // accepted; "3-----" leaves 5 against a match of 1 and is rejected.
                    if (filterValue.Replace(matchItem.Value, string.Empty).Length < matchItem.Value.Length)
                    {
                        var value = matchItem.Value.Replace(',', '.');
                        // A comma becomes a dot before the invariant parse, and the value is
                        // rounded to two places: "3,456" gives 3.46.
                        return (float)Math.Round(float.Parse(value, CultureInfo.InvariantCulture), 2);
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
