/*
 * Converts already parsed JSON dictionaries and lists into route data objects. ParseRouteInfo is
 * the shared building block, reused by the list, detail and recommendation parsers, while small
 * private parsers handle videos, geometry points, video points and splits. Missing nested arrays
 * become empty lists, a missing route object makes the detail or recommendation null, and absent
 * reals read as zero. Every real-valued field goes through the local GetDouble, whereas integers,
 * booleans and strings use JsonConvertor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Recommendation;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Reads the route JSON of the legacy API (as fastJSON's JSON.Parse gives it).
    /// Route info: {"id", "name", "countrycode", "videoscreen" (image URL), "profile" (image URL),
    /// "version", "rating", "ratingcount", "length" (m), "upclimb" (m), "maxslope", "avgslope",
    /// "isfavourite", "arfileurl", "videos": [{"isoflow", "quality", "url", "size"}],
    /// "suitableforcycling", "suitableforrunning", "ismultilap", "laplength" (m), "lapupclimb" (m),
    /// "livesegmentscount", "estimatedtime" (s), "onlineusers"}.
    /// Detail: {"route": route info, "geometry": [{"latitude", "longitude", "altitude", "distance"}],
    /// "videopoints": [{"distance", "videotime" (ms)}], "splits": [{"distance", "name",
    /// "lapfinish" (bool)}], "record" (ms), "userrecord" (ms)}.
    /// Split results: [{"distance", "results": [{"userid", "position", "time" (ms), "useravatar",
    /// "usersex", "nameshort", "namelong", "teamname", "countrycode"}]}].
    /// Recommended: [{"route": route info, "reason": "online" | "friend" | "featured" |
    /// "challenge", "attributes": {"userscount", "friendscount", "challenge": {"challengeid",
    /// "challengename", "challengedetailurl", "challengelogourl"}}}].
    /// </summary>
    public static partial class RouteDataFactory
    {
        /// <summary>
        /// Each element is mapped with ParseRouteInfo through the ParseList extension.
        /// </summary>
        public static IReadOnlyList<RouteInfoData> ParseRouteInfoList(IList<object> json)
        {
            return json.ParseList(ParseRouteInfo);
        }

        public static RouteInfoData ParseRouteInfo(IDictionary<string, object> json)
        {
            // A null object yields null rather than an empty info, which lets ParseDetail and
            // ParseRecommendation tell a missing route apart from a present one.
            if (json == null)
            {
                return null;
            }

            // Length and slopes are read as reals, while upclimb, estimatedtime and the counters
            // are read as integers.
            var info = new RouteInfoData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Name = JsonConvertor.GetString(json, "name"),
                CountryCode = JsonConvertor.GetString(json, "countrycode"),
                VideoScreen = JsonConvertor.GetString(json, "videoscreen"),
                Profile = JsonConvertor.GetString(json, "profile"),
                Version = JsonConvertor.GetInt(json, "version"),
                Rating = JsonConvertor.GetInt(json, "rating"),
                RatingCount = JsonConvertor.GetInt(json, "ratingcount"),
                Length = GetDouble(json, "length"),
                Upclimb = JsonConvertor.GetInt(json, "upclimb"),
                MaxSlope = GetDouble(json, "maxslope"),
                AvgSlope = GetDouble(json, "avgslope"),
                IsFavourite = JsonConvertor.GetBool(json, "isfavourite"),
                ARFileUrl = JsonConvertor.GetString(json, "arfileurl"),
                Videos = JsonConvertor.GetJsonArray(json, "videos").ParseList(ParseVideo) ?? new List<RouteVideoData>(),
                SuitableForCycling = JsonConvertor.GetBool(json, "suitableforcycling"),
                SuitableForRunning = JsonConvertor.GetBool(json, "suitableforrunning"),
                IsMultiLap = JsonConvertor.GetBool(json, "ismultilap"),
                LiveSegmentsCount = JsonConvertor.GetInt(json, "livesegmentscount"),
                EstimatedTime = JsonConvertor.GetInt(json, "estimatedtime"),
                OnlineUsers = JsonConvertor.GetInt(json, "onlineusers")
            };

            // Lap length and lap climb go through setter methods instead of the initializer; both
            // come from GetDouble, so a route without them passes 0 to each setter.
            info.SetLapLength(GetDouble(json, "laplength"));
            info.SetLapUpclimb(GetDouble(json, "lapupclimb"));
            return info;
        }

        public static RouteDetailData ParseDetail(IDictionary<string, object> json)
        {
            // The route info sits under the route key; without it the whole detail is null and
            // geometry and splits are not read.
            var info = ParseRouteInfo(JsonConvertor.GetJsonObject(json, "route"));
            if (info == null)
            {
                return null;
            }

            // Id is taken from the parsed info so detail and info always agree; record and
            // userrecord are milliseconds, so a missing value gives TimeSpan.Zero.
            return new RouteDetailData
            {
                Id = info.Id,
                RouteInfo = info,
                Geometry = JsonConvertor.GetJsonArray(json, "geometry").ParseList(ParseGeometryPoint) ?? new List<RouteGeometryPointData>(),
                VideoPoints = JsonConvertor.GetJsonArray(json, "videopoints").ParseList(ParseVideoPoint) ?? new List<RouteVideoPointData>(),
                Splits = ParseSplits(JsonConvertor.GetJsonArray(json, "splits")),
                Record = TimeSpan.FromMilliseconds(GetDouble(json, "record")),
                UserRecord = TimeSpan.FromMilliseconds(GetDouble(json, "userrecord"))
            };
        }

        /// <summary>
        /// Entries without a route are left out.
        /// </summary>
        public static IReadOnlyList<RouteRecommendationData> ParseRecommended(IList<object> json)
        {
            return json.ParseList(ParseRecommendation);
        }

        private static RouteRecommendationData ParseRecommendation(IDictionary<string, object> json)
        {
            // Returning null here is what the ParseRecommended summary relies on for entries
            // without a route.
            var route = ParseRouteInfo(JsonConvertor.GetJsonObject(json, "route"));
            if (route == null)
            {
                return null;
            }

            // The challenge lookup runs even when attributes is missing; its result is only used
            // when attributes exists.
            var attributes = JsonConvertor.GetJsonObject(json, "attributes");
            var challenge = JsonConvertor.GetJsonObject(attributes, "challenge");
            // With attributes present but no challenge object, ReasonAttributes is built with a
            // null Challenge; user and friend counts are read with GetIntNullable rather than
            // GetInt.
            return new RouteRecommendationData
            {
                Route = route,
                Reason = ParseRecommendationType(JsonConvertor.GetString(json, "reason")),
                ReasonAttributes = attributes == null ? null : new RecommendationAttributesData
                {
                    UsersCount = JsonConvertor.GetIntNullable(attributes, "userscount"),
                    FriendsCount = JsonConvertor.GetIntNullable(attributes, "friendscount"),
                    Challenge = challenge == null ? null : new RecommendationChallengeAttributeData
                    {
                        ChallengeId = JsonConvertor.GetInt(challenge, "challengeid"),
                        ChallengeName = JsonConvertor.GetString(challenge, "challengename"),
                        ChallengeDetailUrl = JsonConvertor.GetString(challenge, "challengedetailurl"),
                        ChallengeLogoUrl = JsonConvertor.GetString(challenge, "challengelogourl")
                    }
                }
            };
        }

        /// <summary>
        /// Matching ignores case; a missing or unknown reason gives Unknown.
        /// </summary>
        private static RecommendationType ParseRecommendationType(string value)
        {
            // IsDefined is needed because Enum.TryParse also accepts numeric text such as "42",
            // which would otherwise give an undefined value; a null or empty reason fails TryParse
            // and also ends as Unknown.
            if (Enum.TryParse(value, true, out RecommendationType type) && Enum.IsDefined(typeof(RecommendationType), type))
            {
                return type;
            }

            return RecommendationType.Unknown;
        }

        /// <summary>
        /// size is read as a long, so sizes beyond the int range are kept.
        /// </summary>
        private static RouteVideoData ParseVideo(IDictionary<string, object> json)
        {
            return new RouteVideoData
            {
                IsOFlow = JsonConvertor.GetBool(json, "isoflow"),
                Quality = JsonConvertor.GetInt(json, "quality"),
                Url = JsonConvertor.GetString(json, "url"),
                Size = JsonConvertor.GetLong(json, "size")
            };
        }

        /// <summary>
        /// Each field is read independently, so a point missing altitude still keeps its
        /// coordinates, with altitude 0.
        /// </summary>
        private static RouteGeometryPointData ParseGeometryPoint(IDictionary<string, object> json)
        {
            return new RouteGeometryPointData
            {
                Latitude = GetDouble(json, "latitude"),
                Longitude = GetDouble(json, "longitude"),
                Altitude = GetDouble(json, "altitude"),
                Distance = GetDouble(json, "distance")
            };
        }

        /// <summary>
        /// videotime stays a raw number of milliseconds here, unlike record, which becomes a
        /// TimeSpan.
        /// </summary>
        private static RouteVideoPointData ParseVideoPoint(IDictionary<string, object> json)
        {
            return new RouteVideoPointData
            {
                Distance = GetDouble(json, "distance"),
                VideoTime = GetDouble(json, "videotime")
            };
        }

        /// <summary>
        /// Splits in distance order; lap finishes are numbered from 0 in that order.
        /// </summary>
        private static List<RouteDetailSplitData> ParseSplits(IList<object> json)
        {
            var splits = new List<RouteDetailSplitData>();
            // A missing splits array gives an empty list, never null.
            if (json == null)
            {
                return splits;
            }

            var lapIndex = 0;
            // Non-object elements are skipped, and OrderBy is stable, so splits at the same
            // distance keep their JSON order; e.g. splits at 5000, 1000 and 3000 m, with the 5000
            // and 3000 ones marked lapfinish, come out as 1000, 3000 (lap 0), 5000 (lap 1).
            foreach (var splitJson in json.OfType<IDictionary<string, object>>().OrderBy(j => GetDouble(j, "distance")))
            {
                var split = new RouteDetailSplitData
                {
                    Distance = GetDouble(splitJson, "distance"),
                    Name = JsonConvertor.GetString(splitJson, "name")
                };

                if (JsonConvertor.GetBool(splitJson, "lapfinish"))
                {
                    // Only lap finishes advance the counter, so ordinary splits between them do
                    // not shift the lap numbers.
                    split.SetLapFinish(true, lapIndex++);
                }

                splits.Add(split);
            }

            return splits;
        }

        /// <summary>
        /// JsonConvertor reads reals only as float, which would cut coordinates short.
        /// </summary>
        private static double GetDouble(IDictionary<string, object> json, string key)
        {
            // A null object or absent key gives 0, as does any value whose type is not handled
            // below.
            if (json == null || !json.TryGetValue(key, out var value))
            {
                return 0;
            }

            // double and long values are returned directly; strings are parsed with the invariant
            // culture, so "12.5" reads the same under any device locale, while "12,5" fails and
            // gives 0.
            switch (value)
            {
                case double d:
                    return d;
                case long l:
                    return l;
                case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed):
                    return parsed;
                default:
                    return 0;
            }
        }
    }
}
