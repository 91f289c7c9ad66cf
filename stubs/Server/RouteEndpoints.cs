// Part of the servers' stand-in: the route catalogue on the REST API, the riders count and the live
// segments on the gateway, the route video files, and the rides of the route's records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Route/*.cs: every call needs the user's token and names its route by routeid; a route that
    /// is not there answers 404. The sport flag (suitableforcycling / suitableforrunning "1")
    /// keeps the other sport's routes and categories out.
    /// </summary>
    public static class RouteEndpoints
    {
        public const int VideoSize = 64 * 1024;
        private const int VideoChunk = 4 * 1024;
        private const int VideoChunkDelayMs = 25;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens, MultiplayerServer multiplayer)
        {
            // ApiOperationGetRouteCategories.cs: the categories of the sport; the favourites one
            // only while the user has favourite routes.
            endpoints.MapGet("/route/categories", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                string sport = SportFlag(await WireFormat.ReadParamsAsync(context.Request));
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    bool hasFavourites = data.Routes.OfType<JsonObject>().Any(r => RouteWire.IsFavourite(r, userId));
                    IEnumerable<JsonObject> categories = data.RouteCategories.OfType<JsonObject>()
                        .Where(c => sport == null || ((bool?)c[sport] ?? false))
                        .Where(c => !((bool?)c["favourites"] ?? false) || hasFavourites);
                    return WireFormat.Json(new JsonArray(categories.Select(c =>
                    {
                        var category = (JsonObject)c.DeepClone();
                        category.Remove("favourites");
                        return (JsonNode)category;
                    }).ToArray()));
                }
            });

            // ApiOperationGetRoutesList.cs: category, name (part of it, any case) and the sport flag.
            endpoints.MapGet("/route/list", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                string sport = SportFlag(p);
                p.TryGetValue("name", out string name);
                int? categoryId = p.TryGetValue("category", out string text) && int.TryParse(text, out int id) ? id : (int?)null;
                string origin = Origin(context.Request);
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    JsonObject category = categoryId.HasValue
                        ? data.RouteCategories.OfType<JsonObject>().FirstOrDefault(c => (int)c["id"] == categoryId.Value)
                        : null;
                    IEnumerable<JsonObject> found = data.Routes.OfType<JsonObject>()
                        .Where(r => sport == null || RouteWire.Suits(r, sport))
                        .Where(r => string.IsNullOrEmpty(name) || ((string)r["name"]).Contains(name, StringComparison.OrdinalIgnoreCase))
                        .Where(r => !categoryId.HasValue || IsInCategory(r, category, userId));
                    return WireFormat.Json(new JsonArray(found.Select(r => (JsonNode)RouteWire.Info(r, userId, origin, multiplayer)).ToArray()));
                }
            });

            // ApiOperationGetRouteDetail.cs: v=2, routeid; the route with geometry, video points
            // and splits.
            endpoints.MapGet("/route/detail", (Func<HttpContext, Task<IResult>>)(context => WithRouteAsync(context, data, tokens,
                (route, userId, p) => WireFormat.Json(RouteWire.Detail(route, data, data.FindUser(userId), Origin(context.Request), multiplayer)))));

            // ApiOperationGetRouteSplitResults.cs: the results of the route's records at its splits
            // and the finish (RouteWire.SplitResults).
            endpoints.MapGet("/route/splitresults", (Func<HttpContext, Task<IResult>>)(context => WithRouteAsync(context, data, tokens,
                (route, userId, p) => WireFormat.Json(RouteWire.SplitResults(route, data)))));

            // ApiOperationGetRecommendedList.cs: the routes the seed recommends, for the route's
            // "recommendedReason", with the riders on the route now.
            endpoints.MapGet("/route/recommended", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                string origin = Origin(context.Request);
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    return WireFormat.Json(new JsonArray(data.Routes.OfType<JsonObject>().Where(r => r["recommendedReason"] != null).Select(r => (JsonNode)new JsonObject
                    {
                        ["route"] = RouteWire.Info(r, userId, origin, multiplayer),
                        ["reason"] = (string)r["recommendedReason"],
                        ["attributes"] = new JsonObject { ["userscount"] = multiplayer.RidersOn((int)r["id"]) }
                    }).ToArray()));
                }
            });

            // ApiOperationGetVirtualPartners.cs: the route's records (RouteWire.Records), filtered by
            // username (part of it, any case), wattkg (at least that many W/kg) or duration (ms, at
            // most that long), ordered by orderby ("wattkg" | "duration") and orderdir, then limit
            // and offset; a record's samples ("timeseries") stay out.
            endpoints.MapGet("/route/virtualpartners", (Func<HttpContext, Task<IResult>>)(context => WithRouteAsync(context, data, tokens, (route, userId, p) =>
            {
                IEnumerable<JsonObject> records = RouteWire.Records(route, data);
                if (p.TryGetValue("username", out string name))
                {
                    records = records.Where(r => ((string)r["username"]).Contains(name, StringComparison.OrdinalIgnoreCase));
                }
                if (p.TryGetValue("wattkg", out string wattKgText) && double.TryParse(wattKgText, NumberStyles.Float, CultureInfo.InvariantCulture, out double wattKg))
                {
                    records = records.Where(r => WattKg(r) >= wattKg);
                }
                if (p.TryGetValue("duration", out string durationText) && double.TryParse(durationText, NumberStyles.Float, CultureInfo.InvariantCulture, out double duration))
                {
                    records = records.Where(r => (double)r["duration"] <= duration);
                }
                if (p.TryGetValue("orderby", out string orderBy))
                {
                    Func<JsonObject, double> key = orderBy == "wattkg" ? WattKg : r => (double)r["duration"];
                    records = p.TryGetValue("orderdir", out string dir) && dir == "desc" ? records.OrderByDescending(key) : records.OrderBy(key);
                }
                records = records.Skip(Int(p, "offset"));
                if (Int(p, "limit") is int limit && limit > 0)
                {
                    records = records.Take(limit);
                }
                return WireFormat.Json(new JsonArray(records.Select(r =>
                {
                    r.Remove("timeseries");
                    return (JsonNode)r;
                }).ToArray()));
            })));

            // ApiOperationRateRoute.cs: routeid, rating (1-5); the route's rating is the rounded
            // mean of its users' ratings.
            endpoints.MapPost("/route/rating", (Func<HttpContext, Task<IResult>>)(context => WithRouteAsync(context, data, tokens, (route, userId, p) =>
            {
                if (!p.TryGetValue("rating", out string text) || !int.TryParse(text, out int rating) || rating < 1 || rating > 5)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "Rating must be 1 to 5");
                }
                route["ratings"] ??= new JsonObject();
                JsonObject ratings = route["ratings"].AsObject();
                ratings[userId.ToString(CultureInfo.InvariantCulture)] = rating;
                route["rating"] = (int)Math.Round(ratings.Average(r => (int)r.Value), MidpointRounding.AwayFromZero);
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // ApiOperationFavourite.cs: PUT adds the route to the user's favourites, DELETE takes
            // it out.
            endpoints.MapPut("/user/route/favourite", (Func<HttpContext, Task<IResult>>)(context => WithRouteAsync(context, data, tokens, (route, userId, p) =>
            {
                if (!RouteWire.IsFavourite(route, userId))
                {
                    route["favouriteOf"] ??= new JsonArray();
                    route["favouriteOf"].AsArray().Add(userId);
                }
                return WireFormat.Json(JsonValue.Create(true));
            })));
            endpoints.MapDelete("/user/route/favourite", (Func<HttpContext, Task<IResult>>)(context => WithRouteAsync(context, data, tokens, (route, userId, p) =>
            {
                if (route["favouriteOf"] is JsonArray users)
                {
                    foreach (JsonNode node in users.Where(u => (int)u == userId).ToList())
                    {
                        users.Remove(node);
                    }
                }
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // GetStravaLiveSegmentsApiOperation.cs: {"premiumUser", "segments"} of the route's
            // "liveSegments", premium while the user's subscription is a running "PREMIUM" one; a
            // route without any answers 400, a user who has not connected Strava ("stravaConnected") 403.
            endpoints.MapGet("/providers/strava/live-segments/routes/{routeId:int}", (HttpContext context, int routeId) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                if ((bool?)user["stravaConnected"] != true)
                {
                    return ApiErrors.Error(StatusCodes.Status403Forbidden, "Strava is not connected");
                }
                lock (data.Sync)
                {
                    JsonObject route = data.Routes.OfType<JsonObject>().FirstOrDefault(r => (int)r["id"] == routeId);
                    if (!(route?["liveSegments"] is JsonArray segments) || segments.Count == 0)
                    {
                        return ApiErrors.Error(StatusCodes.Status400BadRequest, "The route has no live segments");
                    }
                    bool premium = (string)user["subscription"]?["type"] == "PREMIUM" && UserProfile.SubscriptionSecondsLeft(user) > 0;
                    return WireFormat.Json(new JsonObject { ["premiumUser"] = premium, ["segments"] = segments.DeepClone() });
                }
            });

            // The route's video file: VideoSize bytes sent a chunk at a time, so that a download can
            // be paused midway; "Range: bytes=N-" answers 206 with the rest.
            endpoints.MapGet("/video/route-{id:int}.mp4", async (HttpContext context, int id) =>
            {
                if (data.FindRoute(id) == null)
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                var bytes = new byte[VideoSize];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(i * 31 + id);
                }
                long from = 0;
                string range = context.Request.Headers.Range;
                if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal))
                {
                    // Only the start of a "bytes=N-M" range is read, so unlike an HTTP server that
                    // follows the Range standard this stub ignores the end and always sends up to
                    // the last byte; a suffix range such as "bytes=-500" fails to parse, leaves
                    // from at 0 and gets the whole file with 200.
                    long.TryParse(range.Substring(6).Split('-')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out from);
                }
                if (from > 0)
                {
                    context.Response.StatusCode = StatusCodes.Status206PartialContent;
                    context.Response.Headers.ContentRange = "bytes " + from + "-" + (VideoSize - 1) + "/" + VideoSize;
                }
                context.Response.ContentType = "video/mp4";
                context.Response.ContentLength = VideoSize - from;
                for (long sent = from; sent < VideoSize; sent += VideoChunk)
                {
                    int length = (int)Math.Min(VideoChunk, VideoSize - sent);
                    await context.Response.Body.WriteAsync(bytes.AsMemory((int)sent, length), context.RequestAborted);
                    await context.Response.Body.FlushAsync(context.RequestAborted);
                    await Task.Delay(VideoChunkDelayMs, context.RequestAborted);
                }
            });
        }

        /// <summary>
        /// The ride of a route's record ("workoutid") in the wire form of ActivityEndpoints'
        /// /workout/detail, or null: the samples the record carries ("timeseries", as an uploaded
        /// activity keeps them). Call under the data's lock.
        /// </summary>
        public static JsonObject RecordRide(DataStore data, int workoutId)
        {
            foreach (JsonObject route in data.Routes.OfType<JsonObject>())
            {
                JsonObject record = (route["records"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(r => (int)r["workoutid"] == workoutId);
                if (record == null)
                {
                    continue;
                }
                return new JsonObject
                {
                    ["id"] = workoutId,
                    ["userId"] = (int?)data.FindUserByUsername((string)record["username"])?["id"] ?? 0,
                    ["routeId"] = (int)route["id"],
                    ["race"] = false,
                    ["userWeight"] = (double)record["userweight"],
                    ["timeseries"] = record["timeseries"]?.DeepClone() ?? new JsonObject()
                };
            }
            return null;
        }

        private static double WattKg(JsonObject record)
        {
            return (double)record["poweravg"] / (double)record["userweight"];
        }

        private static int Int(Dictionary<string, string> p, string name)
        {
            return p.TryGetValue(name, out string value) && int.TryParse(value, out int number) ? number : 0;
        }

        private static bool IsInCategory(JsonObject route, JsonObject category, int userId)
        {
            if (category == null)
            {
                return false;
            }
            if ((bool?)category["favourites"] ?? false)
            {
                return RouteWire.IsFavourite(route, userId);
            }
            return route["categories"] is JsonArray ids && ids.Any(i => (int)i == (int)category["id"]);
        }

        private static string SportFlag(Dictionary<string, string> p)
        {
            foreach (string flag in new[] { "suitableforcycling", "suitableforrunning" })
            {
                if (p.TryGetValue(flag, out string value) && value == "1")
                {
                    return flag;
                }
            }
            return null;
        }

        private static string Origin(HttpRequest request)
        {
            return request.Scheme + "://" + request.Host;
        }

        private static async Task<IResult> WithRouteAsync(HttpContext context, DataStore data, TokenIssuer tokens,
            Func<JsonObject, int, Dictionary<string, string>, IResult> handle)
        {
            JsonObject user = tokens.UserOf(context.Request);
            if (user == null)
            {
                return TokenIssuer.Unauthorized();
            }
            Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
            int routeId = p.TryGetValue("routeid", out string text) && int.TryParse(text, out int id) ? id : 0;
            lock (data.Sync)
            {
                JsonObject route = data.Routes.OfType<JsonObject>().FirstOrDefault(r => (int)r["id"] == routeId);
                if (route == null)
                {
                    return ApiErrors.NotFound("Route not found: " + routeId);
                }
                return handle(route, (int)user["id"], p);
            }
        }
    }
}
