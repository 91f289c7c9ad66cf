// Part of the servers' stand-in: the events (online races and group rides) on the REST API.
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
    /// Event/ApiOperation*.cs: every call needs the user's token. A seed event is {"id", "type"
    /// ("Race" | "GroupRide"), "name", "routeId", "startInMinutes" (from the server's start),
    /// "capacity", "allowedLateStartSeconds", "password", "laps", "freeAccess", "cycling", "running",
    /// "racers" (user ids), and a group ride's "mode", "durationseconds", "distancemeters", "leaderid",
    /// "magnetmodeteleportgap", "magnetmodespline", "virtualleader" (true: the leader is a
    /// recording, the leader's fastest uploaded ride of the route (RouteWire.BestRide), served under
    /// /cdn/events/)}; the wire form is that of EventDataFactory. An event is planned until its
    /// start, then running until it is finished (see IsFinished). A racer is running while in the
    /// event's room on the multiplayer server, finished once the racer uploaded a ride of the event,
    /// else registered.
    /// </summary>
    public static class EventEndpoints
    {
        private const int WrongPasswordCode = 4031;
        /// <summary>
        /// The leader's series by attribute id, as a ride keeps them, to their names on the wire.
        /// </summary>
        private static readonly Dictionary<string, string> LeaderSeries = new Dictionary<string, string>
        {
            ["12"] = "Distance",
            ["3"] = "Speed",
            ["4"] = "Power"
        };
        /// <summary>
        /// When the events' "startInMinutes" count from.
        /// </summary>
        public static readonly DateTime Started = DateTime.UtcNow;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens, MultiplayerServer multiplayer)
        {
            // ApiOperationGetEventsList.cs: limit, offset, status ("planned" | "active": running),
            // type, userinvolved, finished and the sport flags (see ApiEventFilter).
            endpoints.MapGet("/event/list", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    IEnumerable<JsonObject> found = data.Events.OfType<JsonObject>()
                        .Where(e => !p.TryGetValue("status", out string status) || Status(e, multiplayer) == (status == "active" ? "running" : status))
                        .Where(e => !p.TryGetValue("type", out string type) || string.Equals((string)e["type"], type, StringComparison.OrdinalIgnoreCase))
                        .Where(e => !Flag(p, "userinvolved") || IsRegistered(e, userId))
                        .Where(e => !p.TryGetValue("finished", out string finished) || (finished == "1") == IsFinished(e, multiplayer))
                        .Where(e => !Flag(p, "suitableforcycling") || ((bool?)e["cycling"] ?? false))
                        .Where(e => !Flag(p, "suitableforrunning") || ((bool?)e["running"] ?? false))
                        .Skip(Int(p, "offset"));
                    if (Int(p, "limit") is int limit && limit > 0)
                    {
                        found = found.Take(limit);
                    }
                    return WireFormat.Json(new JsonArray(found.Select(e => (JsonNode)ToWire(e, data, multiplayer, context.Request)).ToArray()));
                }
            });

            // ApiOperationGetOnlineRaceDetail.cs: raceid.
            endpoints.MapGet("/event/race/detail", (Func<HttpContext, Task<IResult>>)(context =>
                WithEventAsync(context, data, tokens, "raceid", "Race", (e, userId, p) => WireFormat.Json(ToWire(e, data, multiplayer, context.Request)))));

            // ApiOperationGetGroupRideDetail.cs: groupRideId.
            endpoints.MapGet("/event/groupride/detail", (Func<HttpContext, Task<IResult>>)(context =>
                WithEventAsync(context, data, tokens, "groupRideId", "GroupRide", (e, userId, p) => WireFormat.Json(ToWire(e, data, multiplayer, context.Request)))));

            // ApiOperationEventRegister.cs: eventid, password; a wrong password answers 403.
            endpoints.MapPost("/event/register", (Func<HttpContext, Task<IResult>>)(context =>
                WithEventAsync(context, data, tokens, "eventid", null, (e, userId, p) =>
                {
                    string password = (string)e["password"];
                    if (!string.IsNullOrEmpty(password) && (!p.TryGetValue("password", out string given) || given != password))
                    {
                        return WireFormat.Error(StatusCodes.Status403Forbidden, WrongPasswordCode, "Wrong password");
                    }
                    if (!IsRegistered(e, userId))
                    {
                        e["racers"] ??= new JsonArray();
                        e["racers"].AsArray().Add(userId);
                    }
                    return WireFormat.Json(JsonValue.Create(true));
                })));

            // ApiOperationEventUnregister.cs: eventid.
            endpoints.MapPost("/event/unregister", (Func<HttpContext, Task<IResult>>)(context =>
                WithEventAsync(context, data, tokens, "eventid", null, (e, userId, p) =>
                {
                    if (e["racers"] is JsonArray racers)
                    {
                        foreach (JsonNode node in racers.Where(r => (int)r == userId).ToList())
                        {
                            racers.Remove(node);
                        }
                    }
                    return WireFormat.Json(JsonValue.Create(true));
                })));

            // VirtualGroupRideLeaderCdnOperation.cs: {"routeId", "timeseries"}, the series by
            // attribute name as base64 of gzipped JSON: those of the leader's recording; 404 while
            // the leader has none.
            endpoints.MapGet("/cdn/events/{id:int}/leader.json", (int id) =>
            {
                lock (data.Sync)
                {
                    JsonObject e = data.Events.OfType<JsonObject>().FirstOrDefault(found => (int)found["id"] == id);
                    JsonObject ride = (bool?)e?["virtualleader"] ?? false
                        ? RouteWire.BestRide(data.FindRoute((int)e["routeId"]), data.FindUser((int?)e["leaderid"] ?? 0)).Ride
                        : null;
                    if (ride == null)
                    {
                        return Results.NotFound();
                    }
                    var series = new JsonObject(LeaderSeries.Where(s => ride["timeseries"][s.Key] != null)
                        .Select(s => KeyValuePair.Create(s.Value, ride["timeseries"][s.Key].DeepClone())));
                    return WireFormat.Json(new JsonObject
                    {
                        ["routeId"] = (int)e["routeId"],
                        ["timeseries"] = Convert.ToBase64String(ArEndpoints.Gzip(series.ToJsonString()))
                    });
                }
            });
        }

        private static JsonObject ToWire(JsonObject e, DataStore data, MultiplayerServer multiplayer, HttpRequest request)
        {
            bool groupRide = (string)e["type"] == "GroupRide";
            DateTime start = Start(e);
            List<int> riding = multiplayer.RidersIn((int)e["id"]);
            JsonObject route = data.Routes.OfType<JsonObject>().FirstOrDefault(r => (int)r["id"] == (int)e["routeId"]);
            var wire = new JsonObject
            {
                ["id"] = (int)e["id"],
                ["name"] = (string)e["name"],
                ["type"] = groupRide ? "groupride" : "race",
                ["status"] = Status(e, multiplayer),
                ["routeid"] = (int)e["routeId"],
                ["distance"] = route == null ? 0 : (double)route["length"],
                ["starttime"] = start.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                ["ownername"] = (string)e["ownername"],
                ["capacity"] = (int?)e["capacity"] ?? 0,
                ["allowedlatestartseconds"] = (int?)e["allowedLateStartSeconds"] ?? 0,
                ["passwordrequired"] = !string.IsNullOrEmpty((string)e["password"]),
                ["laps"] = (int?)e["laps"] ?? 1,
                ["freeaccess"] = (bool?)e["freeAccess"] ?? false,
                ["suitableforcycling"] = (bool?)e["cycling"] ?? false,
                ["suitableforrunning"] = (bool?)e["running"] ?? false,
                ["racers"] = new JsonArray((e["racers"] as JsonArray ?? new JsonArray()).Select(r =>
                {
                    JsonObject rider = data.FindUser((int)r);
                    return (JsonNode)new JsonObject
                    {
                        ["userid"] = (int)r,
                        ["name"] = (string)rider?["username"],
                        ["age"] = Age((string)rider?["birthDate"]),
                        ["ftp"] = (int?)rider?["ftp"] ?? 0,
                        ["sex"] = (string)rider?["sex"],
                        ["countrycode"] = (string)rider?["countryId"],
                        ["status"] = riding.Contains((int)r) ? "running"
                            : (rider?["activities"] as JsonArray ?? new JsonArray()).Any(a => (int?)a["eventId"] == (int)e["id"]) ? "finished" : "registered"
                    };
                }).ToArray())
            };
            if (groupRide)
            {
                foreach (string field in new[] { "mode", "durationseconds", "distancemeters", "leaderid", "magnetmodeteleportgap", "magnetmodespline" })
                {
                    wire[field] = e[field]?.DeepClone();
                }
                if ((bool?)e["virtualleader"] ?? false)
                {
                    wire["virtualleaderurl"] = request.Scheme + "://" + request.Host + "/cdn/events/" + (int)e["id"] + "/leader.json";
                }
            }
            return wire;
        }

        private static string Status(JsonObject e, MultiplayerServer multiplayer)
        {
            return DateTime.UtcNow < Start(e) ? "planned" : IsFinished(e, multiplayer) ? "finished" : "running";
        }

        /// <summary>
        /// Full years since the birth date ("yyyy-MM-dd"); 0 without one.
        /// </summary>
        private static int Age(string birthDate)
        {
            if (!DateTime.TryParse(birthDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime born))
            {
                return 0;
            }
            DateTime today = DateTime.UtcNow.Date;
            int age = today.Year - born.Year;
            return born.AddYears(age) > today ? age - 1 : age;
        }

        private static DateTime Start(JsonObject e)
        {
            return Started.AddMinutes((int?)e["startInMinutes"] ?? 60);
        }

        /// <summary>
        /// Whether the event's time is over: nobody may start it any longer (its allowed late start
        /// and a group ride's duration have passed since its start) and nobody rides it.
        /// </summary>
        private static bool IsFinished(JsonObject e, MultiplayerServer multiplayer)
        {
            int seconds = Math.Max((int?)e["allowedLateStartSeconds"] ?? 0, (int?)e["durationseconds"] ?? 0);
            return DateTime.UtcNow > Start(e).AddSeconds(seconds) && multiplayer.RidersIn((int)e["id"]).Count == 0;
        }

        private static bool IsRegistered(JsonObject e, int userId)
        {
            return e["racers"] is JsonArray racers && racers.Any(r => (int)r == userId);
        }

        private static bool Flag(Dictionary<string, string> p, string name)
        {
            return p.TryGetValue(name, out string value) && value == "1";
        }

        private static int Int(Dictionary<string, string> p, string name)
        {
            return p.TryGetValue(name, out string value) && int.TryParse(value, out int number) ? number : 0;
        }

        private static async Task<IResult> WithEventAsync(HttpContext context, DataStore data, TokenIssuer tokens, string idName, string type,
            Func<JsonObject, int, Dictionary<string, string>, IResult> handle)
        {
            JsonObject user = tokens.UserOf(context.Request);
            if (user == null)
            {
                return TokenIssuer.Unauthorized();
            }
            Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
            int id = p.TryGetValue(idName, out string text) && int.TryParse(text, out int number) ? number : 0;
            lock (data.Sync)
            {
                JsonObject found = data.Events.OfType<JsonObject>().FirstOrDefault(e => (int)e["id"] == id);
                if (found == null || (type != null && (string)found["type"] != type))
                {
                    return ApiErrors.NotFound("Event not found: " + id);
                }
                return handle(found, (int)user["id"], p);
            }
        }
    }
}
