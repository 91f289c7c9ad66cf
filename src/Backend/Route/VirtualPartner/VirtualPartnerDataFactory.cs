/*
 * Converts a JSON array of route records into VirtualPartnerData. Each field is read with a
 * default when it is absent, and power per kilogram is derived from average power and user weight.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public static class VirtualPartnerDataFactory
    {
        public static IReadOnlyList<VirtualPartnerData> ParseRouteRecords(IList<object> jsonArray)
        {
            return JsonConvertor.ParseList(jsonArray, ParseRecord);
        }

        private static VirtualPartnerData ParseRecord(IDictionary<string, object> json)
        {
            // Duration arrives as integer milliseconds: 753000 becomes 12 minutes 33 seconds.
            // Type, JerseyId and Selected are not set here.
            var data = new VirtualPartnerData
            {
                ActivityId = JsonConvertor.GetInt(json, "workoutid", 0),
                UserName = JsonConvertor.GetString(json, "username"),
                UserGender = UserDataFactory.ParseGender(JsonConvertor.GetString(json, "usersex")),
                UserAvatarUrl = JsonConvertor.GetString(json, "useravatar"),
                UserFtp = JsonConvertor.GetInt(json, "userftp", 0),
                Duration = TimeSpan.FromMilliseconds(JsonConvertor.GetInt(json, "duration", 0)),
                DeviceName = JsonConvertor.GetString(json, "devicename"),
                AverageSpeed = JsonConvertor.GetFloat(json, "speedavg", 0.0f),
                RecordMode = RouteRecordModeExtension.ParseFromString(JsonConvertor.GetString(json, "mode")),
            };

            var averagePower = JsonConvertor.GetFloat(json, "poweravg", 0.0f);
            var userWeight = JsonConvertor.GetFloat(json, "userweight", 0.0f);
            // A weight of zero or less yields 0 instead of dividing; 250 W at 70 kg gives about
            // 3.57 W/kg.
            data.AveragePowerPerKg = userWeight <= 0.0f ? 0.0f : (averagePower) / userWeight;

            return data;
        }
    }
}
