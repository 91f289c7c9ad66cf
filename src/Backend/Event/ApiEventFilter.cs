using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Filter of the event list request. Unset (null) criteria are not sent.
    /// </summary>
    public class ApiEventFilter
    {
        public ApiEventFilter(int limit = 0)
        {
            Limit = limit;
        }

        /// <summary>
        /// Most events to list; 0 for the server's default.
        /// </summary>
        public int Limit { get; }

        public ApiEventStatus? Status { get; set; }

        public EventType? Type { get; set; }

        public bool? IsExclusive { get; set; }

        /// <summary>
        /// Lists exclusive events before the others.
        /// </summary>
        public bool ExclusiveFirst { get; set; }

        /// <summary>
        /// True lists only events the user is registered for.
        /// </summary>
        public bool? UserInvolved { get; set; }

        public bool? Finished { get; set; }

        /// <summary>
        /// Earliest start time (UTC) of the listed events.
        /// </summary>
        public DateTime? DateFrom { get; set; }

        public bool? SuitableForCycling { get; set; }

        public bool? SuitableForRunning { get; set; }

        /// <summary>
        /// A flag as the API reads it: "1" or "0".
        /// </summary>
        public static string BoolToApiStr(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Parameters: limit, offset, status ("planned" | "active"), type ("race" | "groupride"),
        /// exclusive, exclusivefirst, userinvolved, finished, suitableforcycling,
        /// suitableforrunning ("1" | "0"), datefrom (ISO 8601 UTC).
        /// </summary>
        public void SetUpParameters(IDictionary<string, string> p)
        {
            if (Limit > 0)
            {
                p["limit"] = Limit.ToString(CultureInfo.InvariantCulture);
            }

            if (Status.HasValue)
            {
                p["status"] = Status.Value.ToString().ToLowerInvariant();
            }

            if (Type.HasValue)
            {
                p["type"] = Type.Value.ToString().ToLowerInvariant();
            }

            SetFlag(p, "exclusive", IsExclusive);
            if (ExclusiveFirst)
            {
                p["exclusivefirst"] = BoolToApiStr(true);
            }

            SetFlag(p, "userinvolved", UserInvolved);
            SetFlag(p, "finished", Finished);
            SetFlag(p, "suitableforcycling", SuitableForCycling);
            SetFlag(p, "suitableforrunning", SuitableForRunning);

            if (DateFrom.HasValue)
            {
                p["datefrom"] = DateFrom.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
        }

        private static void SetFlag(IDictionary<string, string> p, string name, bool? value)
        {
            if (value.HasValue)
            {
                p[name] = BoolToApiStr(value.Value);
            }
        }
    }
}
