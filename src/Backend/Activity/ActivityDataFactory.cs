using System;
using System.Collections.Generic;
using System.Globalization;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Activity
{
    public static class ActivityDataFactory
    {
        /// <summary>
        /// A past activity from the workout detail (version 2): "id", "userId", "routeId", "race",
        /// "userWeight", "startUtc" and "timeseries", an object from attribute id (as text) to the
        /// 1 Hz values; a null value becomes NaN, a key that is not a number is skipped.
        /// </summary>
        public static ActivityApiData ParseVirtualPartnerActivity(IDictionary<string, object> json)
        {
            if (json == null)
            {
                return null;
            }

            var activity = new ActivityApiData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                UserId = JsonConvertor.GetInt(json, "userId"),
                RouteId = JsonConvertor.GetInt(json, "routeId"),
                Race = JsonConvertor.GetBool(json, "race"),
                UserWeight = JsonConvertor.GetFloat(json, "userWeight"),
                StartTimeUtc = JsonConvertor.GetDateTimeUtc(json, "startUtc"),
                Timeseries = new Dictionary<SydenorAttribute, List<double>>()
            };

            var timeseries = JsonConvertor.GetJsonObject(json, "timeseries");
            if (timeseries == null)
            {
                return activity;
            }

            foreach (var pair in timeseries)
            {
                if (!int.TryParse(pair.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var attributeId) ||
                    !(pair.Value is IList<object> values))
                {
                    continue;
                }

                var series = new List<double>(values.Count);
                foreach (var value in values)
                {
                    series.Add(value == null ? double.NaN : Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }

                activity.Timeseries[(SydenorAttribute)attributeId] = series;
            }

            return activity;
        }
    }
}
