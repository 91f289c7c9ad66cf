/*
 * Parses the split-results array into one entry per split distance, each holding the users'
 * results there. Elements go through the ParseList extension, and reals through the factory's
 * private GetDouble so they keep double precision.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route
{
    public static partial class RouteDataFactory
    {
        public static IReadOnlyList<RouteSplitResultData> ParseSplitResults(IList<object> json)
        {
            // A split without a results array gets an empty list, never null.
            return json.ParseList(splitJson => new RouteSplitResultData
            {
                Distance = GetDouble(splitJson, "distance"),
                UserResults = JsonConvertor.GetJsonArray(splitJson, "results").ParseList(ParseUserSplitResult) ?? new List<UserSplitResultData>()
            });
        }

        /// <summary>
        /// time is in milliseconds, so 83500 becomes 1 min 23.5 s; usersex is read as text and
        /// handed to UserDataFactory.ParseGender, and any other missing field takes JsonConvertor's
        /// default.
        /// </summary>
        private static UserSplitResultData ParseUserSplitResult(IDictionary<string, object> json)
        {
            return new UserSplitResultData
            {
                UserId = JsonConvertor.GetInt(json, "userid"),
                Position = JsonConvertor.GetInt(json, "position"),
                Time = TimeSpan.FromMilliseconds(GetDouble(json, "time")),
                UserAvatarUrl = JsonConvertor.GetString(json, "useravatar"),
                Gender = UserDataFactory.ParseGender(JsonConvertor.GetString(json, "usersex")),
                NameShort = JsonConvertor.GetString(json, "nameshort"),
                NameLong = JsonConvertor.GetString(json, "namelong"),
                TeamName = JsonConvertor.GetString(json, "teamname"),
                CountryCode = JsonConvertor.GetString(json, "countrycode")
            };
        }
    }
}
