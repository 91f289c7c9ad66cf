/*
 * Builds the request for one group ride and turns the answer into GroupRideData. The id goes out
 * as groupRideId. The result's shared event fields are parsed by EventDataFactory first. The
 * group-ride fields are then read with fallbacks, and the magnet-mode spline is built from a list
 * of [x, y] pairs. Malformed spline points are dropped, not reported.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Fetches one group ride with its riders: parameter groupRideId; the result is an event
    /// object (see EventDataFactory) with the group ride's "mode" ("reality" | "magnet"),
    /// "durationseconds", "distancemeters", "leaderid", "magnetmodespline" ([[x, y], ...]),
    /// "magnetmodeteleportgap" (km) and "virtualleaderurl" (the leader's recording).
    /// </summary>
    public class ApiOperationGetGroupRideDetail : ApiOperation<GroupRideData>
    {
        private readonly int groupRideId;

        public ApiOperationGetGroupRideDetail(int groupRideId)
        {
            this.groupRideId = groupRideId;
        }

        protected override string Uri => "/event/groupride/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["groupRideId"] = groupRideId.ToString(CultureInfo.InvariantCulture);
        }

        protected override GroupRideData ParseResultObject(IDictionary<string, object> json)
        {
            // The type is always set to GroupRide, whatever the event parsing gave.
            var groupRide = new GroupRideData(EventDataFactory.ParseEvent(json))
            {
                Type = EventType.GroupRide,
                Mode = EventDataFactory.ParseEnum(JsonConvertor.GetString(json, "mode"), GroupRideMode.Reality),
                DurationSeconds = JsonConvertor.GetInt(json, "durationseconds"),
                DistanceMeters = JsonConvertor.GetInt(json, "distancemeters"),
                LeaderId = JsonConvertor.GetInt(json, "leaderid", -1),
                MagnetModeTeleportGap = JsonConvertor.GetFloat(json, "magnetmodeteleportgap"),
                VirtualGroupRideLeaderUrl = JsonConvertor.GetString(json, "virtualleaderurl")
            };

            var spline = JsonConvertor.GetJsonArray(json, "magnetmodespline");
            // With no spline in the answer, MagnetModeSpline keeps its initial value.
            if (spline != null)
            {
                // Entries that are not lists or have fewer than two elements are dropped; extra
                // elements are ignored. Example: [[0, 1.5], [10, 2], [3]] gives (0, 1.5) and (10,
                // 2).
                groupRide.MagnetModeSpline = spline
                    .OfType<IList<object>>()
                    .Where(point => point.Count >= 2)
                    .Select(point => new KeyValuePair<double, double>(ToDouble(point[0]), ToDouble(point[1])))
                    .ToList();
            }

            return groupRide;
        }

        private static double ToDouble(object value)
        {
            // Only double and long are read; any other value, such as a string or null, becomes 0.
            return value is double d ? d : value is long l ? l : 0;
        }
    }
}
