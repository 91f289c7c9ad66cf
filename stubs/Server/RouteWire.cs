// Part of the servers' stand-in: writes the seed's routes in the legacy API's route JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>
    /// A seed route is {"id", "name", "length", "points": [{"lat", "lon", "elevation", "distance"}],
    /// "cycling", "running", "categories", "countrycode", "rating", "ratings" (user id to stars),
    /// "favouriteOf" (user ids), "multilap", "laplength", "lapupclimb", "splits", "records" (see
    /// Records), "video", "trial", "ar" (see ArEndpoints)}; the wire form is that of RouteDataFactory. The video moves at 8 m/s.
    /// "onlineusers" are the riders on the route on the multiplayer server, "record" the fastest of
    /// the route's records, "userrecord" the user's best time from the rides the user uploaded (see BestRide).
    /// </summary>
    public static class RouteWire
    {
        private const double VideoMetresPerSecond = 8;

        public static bool IsFavourite(JsonObject route, int userId)
        {
            return route["favouriteOf"] is JsonArray users && users.Any(u => (int)u == userId);
        }

        public static bool Suits(JsonObject route, string sportFlag)
        {
            return (bool?)route[sportFlag == "suitableforrunning" ? "running" : "cycling"] ?? false;
        }

        public static JsonObject Info(JsonObject route, int userId, string origin, MultiplayerServer multiplayer)
        {
            int id = (int)route["id"];
            JsonArray points = route["points"].AsArray();
            double length = (double)route["length"];
            double upclimb = 0;
            double maxSlope = 0;
            for (int i = 1; i < points.Count; i++)
            {
                double rise = (double)points[i]["elevation"] - (double)points[i - 1]["elevation"];
                double run = (double)points[i]["distance"] - (double)points[i - 1]["distance"];
                upclimb += Math.Max(0, rise);
                maxSlope = Math.Max(maxSlope, run > 0 ? rise / run * 100 : 0);
            }
            double avgSlope = ((double)points[points.Count - 1]["elevation"] - (double)points[0]["elevation"]) / length * 100;
            var videos = new JsonArray();
            if ((bool?)route["video"] ?? false)
            {
                videos.Add(new JsonObject
                {
                    ["isoflow"] = false,
                    ["quality"] = 720,
                    ["url"] = origin + "/video/route-" + id + ".mp4",
                    ["size"] = (long?)route["videoSize"] ?? RouteEndpoints.VideoSize
                });
            }
            JsonObject ratings = route["ratings"] as JsonObject;
            return new JsonObject
            {
                ["id"] = id,
                ["name"] = (string)route["name"],
                ["countrycode"] = (string)route["countrycode"] ?? "CZ",
                ["videoscreen"] = origin + "/cdn/routes/" + id + ".jpg",
                ["profile"] = origin + "/cdn/routes/" + id + "-profile.png",
                ["version"] = 1,
                ["rating"] = (int?)route["rating"] ?? 0,
                ["ratingcount"] = ratings == null ? 0 : ratings.Count,
                ["length"] = length,
                ["upclimb"] = (int)Math.Round(upclimb),
                ["maxslope"] = Math.Round(maxSlope, 2),
                ["avgslope"] = Math.Round(avgSlope, 2),
                ["isfavourite"] = IsFavourite(route, userId),
                ["arfileurl"] = route["ar"] == null ? null : origin + "/cdn/ar/route-" + id + ".json.gz",
                ["videos"] = videos,
                ["suitableforcycling"] = (bool?)route["cycling"] ?? false,
                ["suitableforrunning"] = (bool?)route["running"] ?? false,
                ["ismultilap"] = (bool?)route["multilap"] ?? false,
                ["laplength"] = (double?)route["laplength"] ?? 0,
                ["lapupclimb"] = (double?)route["lapupclimb"] ?? 0,
                ["livesegmentscount"] = route["liveSegments"] is JsonArray segments ? segments.Count : 0,
                ["estimatedtime"] = (int)(length / VideoMetresPerSecond),
                ["onlineusers"] = multiplayer.RidersOn(id)
            };
        }

        public static JsonObject Detail(JsonObject route, DataStore data, JsonObject user, string origin, MultiplayerServer multiplayer)
        {
            JsonArray points = route["points"].AsArray();
            return new JsonObject
            {
                ["route"] = Info(route, (int)user["id"], origin, multiplayer),
                ["geometry"] = new JsonArray(points.Select(p => (JsonNode)new JsonObject
                {
                    ["latitude"] = (double)p["lat"],
                    ["longitude"] = (double)p["lon"],
                    ["altitude"] = (double)p["elevation"],
                    ["distance"] = (double)p["distance"]
                }).ToArray()),
                ["videopoints"] = new JsonArray(points.Select(p => (JsonNode)new JsonObject
                {
                    ["distance"] = (double)p["distance"],
                    ["videotime"] = (double)p["distance"] / VideoMetresPerSecond * 1000
                }).ToArray()),
                ["splits"] = route["splits"]?.DeepClone() ?? new JsonArray(),
                ["record"] = Records(route, data).Select(r => (double)r["duration"]).DefaultIfEmpty(0).Min(),
                ["userrecord"] = BestRide(route, user).Time * 1000
            };
        }

        /// <summary>
        /// The user's fastest ride of the route's length, as the user uploaded it, and its time in
        /// seconds (see TimeTo); (null, 0) when none reached the length.
        /// </summary>
        public static (JsonObject Ride, int Time) BestRide(JsonObject route, JsonObject user)
        {
            double length = (double)route["length"];
            return (user?["activities"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(a => (int)a["routeId"] == (int)route["id"])
                .Select(a => (Ride: a, Time: TimeTo(a, length)))
                .Where(r => r.Time > 0)
                .OrderBy(r => r.Time)
                .FirstOrDefault();
        }

        /// <summary>
        /// The route's records: its seeded "records" ({"workoutid", "username", "usersex", "userftp",
        /// "devicename", "mode", "userweight", "timeseries"}) and each named user's best uploaded ride,
        /// those that reached the route's length, each with the figures of its samples: "duration"
        /// (ms, see TimeTo), "poweravg" (W) and "speedavg" (km/h) until then. Call under the data's lock.
        /// </summary>
        public static List<JsonObject> Records(JsonObject route, DataStore data)
        {
            var records = (route["records"] as JsonArray ?? new JsonArray()).Select(r => (JsonObject)r.DeepClone()).ToList();
            foreach (JsonObject user in data.Users.OfType<JsonObject>().Where(u => u["username"] != null))
            {
                JsonObject ride = BestRide(route, user).Ride;
                if (ride != null)
                {
                    records.Add(new JsonObject
                    {
                        ["workoutid"] = (int)ride["id"],
                        ["username"] = (string)user["username"],
                        ["usersex"] = (string)user["sex"],
                        ["userftp"] = (int?)user["ftp"] ?? 0,
                        ["mode"] = (bool?)ride["race"] == true && ((int?)ride["eventId"] ?? 0) == 0 ? "timetrial" : "normal",
                        ["userweight"] = (double?)ride["userWeight"] ?? (double?)user["weight"] ?? 0,
                        ["timeseries"] = ride["timeseries"].DeepClone()
                    });
                }
            }
            double length = (double)route["length"];
            foreach (JsonObject record in records)
            {
                int time = TimeTo(record, length);
                record["duration"] = time * 1000.0;
                record["poweravg"] = Math.Round((record["timeseries"]?["4"] as JsonArray ?? new JsonArray()).Take(time)
                    .Where(w => w != null).Select(w => (double)w).DefaultIfEmpty(0).Average());
                record["speedavg"] = time > 0 ? Math.Round(length / time * 3.6, 1) : 0;
            }
            return records.Where(r => (double)r["duration"] > 0).ToList();
        }

        /// <summary>
        /// The route's split results: at each split and the finish, each user's best time (ms) of
        /// the route's records (see TimeTo), fastest first.
        /// </summary>
        public static JsonArray SplitResults(JsonObject route, DataStore data)
        {
            List<JsonObject> records = Records(route, data);
            IEnumerable<double> distances = (route["splits"] as JsonArray ?? new JsonArray()).Select(s => (double)s["distance"])
                .Append((double)route["length"]).Distinct();
            return new JsonArray(distances.Select(distance => (JsonNode)new JsonObject
            {
                ["distance"] = distance,
                ["results"] = new JsonArray(records
                    .GroupBy(r => (string)r["username"], (name, rides) => (Name: name, Time: rides.Min(r => TimeTo(r, distance))))
                    .OrderBy(r => r.Time)
                    .Select((r, i) => (JsonNode)new JsonObject
                    {
                        ["userid"] = (int?)data.FindUserByUsername(r.Name)?["id"] ?? 0,
                        ["position"] = i + 1,
                        ["time"] = r.Time * 1000,
                        ["nameshort"] = r.Name
                    }).ToArray())
            }).ToArray());
        }

        /// <summary>
        /// The seconds a ride took until its distance series ("12", sample i at the end of second
        /// i + 1) reached the distance, 0 when it never did.
        /// </summary>
        private static int TimeTo(JsonObject ride, double distance)
        {
            return (ride["timeseries"]?["12"] as JsonArray ?? new JsonArray()).ToList().FindIndex(d => d != null && (double)d >= distance) + 1;
        }
    }
}
