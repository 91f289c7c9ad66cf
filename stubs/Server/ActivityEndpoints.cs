// Part of the servers' stand-in: the user's finished rides, imported on the REST API (old path) or
// uploaded through the API gateway (new path).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Activity/ApiOperationImportActivity.cs, AsyncState/ApiAsyncState.2.cs,
    /// ApiOperationGetActivity.cs and Upload/*ApiGatewayOperation.cs; all need the user's token. A
    /// user keeps the rides in "activities": {"id", "userId", "routeId", "eventId" (0 for none),
    /// "race", "userWeight", "startUtc", "distance", "points", "timeseries" (attribute id as text to
    /// the 1 Hz values)}.
    /// The career points of a ride are added to the user's career only when its points checksum
    /// matches its start time, points and distance.
    /// </summary>
    public static class ActivityEndpoints
    {
        private const int FirstActivityId = 20001;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // Import processes by id: the user, the imported ride's id and the state reached.
            var processes = new Dictionary<string, JsonObject>();

            // ApiOperationImportActivity.cs: file (the TrainingRecord XML gzipped, in base64),
            // compressed, ftype, hoursoffset, statisticdata; keeps the ride and answers the
            // import's process id as a JSON string. The process is Pending until it is asked about.
            endpoints.MapPost("/workout/import", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                JsonObject activity;
                try
                {
                    activity = FromTrainingRecord(XDocument.Parse(Gunzip(p.GetValueOrDefault("file"))).Root);
                }
                catch (Exception e) when (e is FormatException || e is InvalidDataException || e is ArgumentNullException || e is XmlException)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "The file is not a gzipped base64 training record: " + e.Message);
                }
                lock (data.Sync)
                {
                    string id = Guid.NewGuid().ToString("N");
                    processes[id] = new JsonObject { ["state"] = "Pending", ["userId"] = user["id"].DeepClone(), ["workoutid"] = data.ImportsFail ? null : Keep(data, user, activity) };
                    return WireFormat.Json(JsonValue.Create(id));
                }
            });

            // AsyncState/ApiAsyncState.2.cs: processid; each question moves the process one step
            // on (Pending, Running, Succeeded, or Failed for a ride not kept) and answers {"id",
            // "state", "stateDetail", "completed", "result": {"workoutid"}}.
            endpoints.MapGet("/async/state", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                lock (data.Sync)
                {
                    string id = p.GetValueOrDefault("processid") ?? string.Empty;
                    if (!processes.TryGetValue(id, out JsonObject process) || (int)process["userId"] != (int)user["id"])
                    {
                        return WireFormat.Json(new JsonObject { ["id"] = null });
                    }
                    if ((string)process["state"] == "Pending")
                    {
                        process["state"] = "Running";
                    }
                    else if ((string)process["state"] == "Running")
                    {
                        process["state"] = process["workoutid"] == null ? "Failed" : "Succeeded";
                    }
                    bool completed = (string)process["state"] != "Running";
                    return WireFormat.Json(new JsonObject
                    {
                        ["id"] = id,
                        ["state"] = process["state"].DeepClone(),
                        ["stateDetail"] = null,
                        ["completed"] = completed,
                        ["result"] = completed && process["workoutid"] != null ? new JsonObject { ["workoutid"] = process["workoutid"].DeepClone() } : null
                    });
                }
            });

            // ApiOperationGetActivity.cs: workoutid, v, timeseriesids (a JSON array of attribute
            // ids); a ride of any user with only those series.
            endpoints.MapGet("/workout/detail", async (HttpContext context) =>
            {
                if (tokens.UserOf(context.Request) == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                int[] series = p.TryGetValue("timeseriesids", out string ids) ? JsonSerializer.Deserialize<int[]>(ids) : null;
                lock (data.Sync)
                {
                    JsonObject activity = Find(data, p.GetValueOrDefault("workoutid"));
                    if (activity == null)
                    {
                        return ApiErrors.NotFound("No activity " + p.GetValueOrDefault("workoutid"));
                    }
                    var detail = (JsonObject)activity.DeepClone();
                    var timeseries = (JsonObject)detail["timeseries"];
                    foreach (string key in timeseries.Select(pair => pair.Key).ToList())
                    {
                        if (series != null && !series.Contains(int.Parse(key, CultureInfo.InvariantCulture)))
                        {
                            timeseries.Remove(key);
                        }
                    }
                    return WireFormat.Json(detail);
                }
            });

            // Upload/ActivityManager.cs (ActivityUploadApiGatewayOperation): multipart "file", the
            // ActivityDataNew JSON gzipped, in base64; answers {"activityId"}.
            endpoints.MapPost("/activities", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                JsonObject upload;
                try
                {
                    upload = JsonNode.Parse(Gunzip(p.GetValueOrDefault("file"))) as JsonObject;
                }
                catch (Exception e) when (e is FormatException || e is InvalidDataException || e is ArgumentNullException || e is JsonException)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "The file is not a gzipped base64 activity: " + e.Message);
                }
                if (upload == null)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "No activity given");
                }
                lock (data.Sync)
                {
                    var activity = new JsonObject
                    {
                        ["routeId"] = (int?)upload["routeId"] ?? 0,
                        ["eventId"] = (int?)upload["eventId"] ?? 0,
                        ["race"] = upload["raceTime"] != null && (double)upload["raceTime"] > 0,
                        ["userWeight"] = upload["user"]?["weight"]?.DeepClone(),
                        ["startUtc"] = upload["startUTC"]?.DeepClone(),
                        ["distance"] = upload["distM"]?.DeepClone() ?? 0,
                        ["careerInfo"] = upload["careerInfo"]?.DeepClone(),
                        ["timeseries"] = upload["timeseries"]?.DeepClone() ?? new JsonObject()
                    };
                    return WireFormat.Json(new JsonObject { ["activityId"] = Keep(data, user, activity).ToString(CultureInfo.InvariantCulture) });
                }
            });

            // Upload/ActivityUploadCheckApiGatewayOperation.cs: activityId; the user's uploaded
            // ride, 404 while there is none.
            endpoints.MapGet("/activities/app", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    JsonObject activity = Find(data, context.Request.Query["activityId"]);
                    if (activity == null || (int)activity["userId"] != (int)user["id"])
                    {
                        return ApiErrors.NotFound("No activity " + context.Request.Query["activityId"]);
                    }
                    return WireFormat.Json(new JsonObject { ["activityId"] = activity["id"].ToString() });
                }
            });
        }

        /// <summary>
        /// Gives the ride its id, adds it to the user's rides and its points, when the checksum
        /// matches, to the user's career; call under the data's lock.
        /// </summary>
        private static int Keep(DataStore data, JsonObject user, JsonObject activity)
        {
            int id = data.Users.OfType<JsonObject>().SelectMany(u => u["activities"]?.AsArray() ?? new JsonArray())
                .Select(a => (int)a["id"]).DefaultIfEmpty(FirstActivityId - 1).Max() + 1;
            activity["id"] = id;
            activity["userId"] = user["id"].DeepClone();
            activity["userWeight"] ??= user["weight"]?.DeepClone();
            activity["points"] = CreditedPoints(activity);
            activity.Remove("careerInfo");
            user["activities"] ??= new JsonArray();
            user["activities"].AsArray().Add(activity);
            int points = (int)activity["points"];
            if (points > 0)
            {
                user["career"] ??= new JsonObject();
                JsonObject career = user["career"].AsObject();
                career["sydenorPointsOverall"] = ((int?)career["sydenorPointsOverall"] ?? 0) + points;
                career["sydenorPointsSpendable"] = ((int?)career["sydenorPointsSpendable"] ?? 0) + points;
            }
            return id;
        }

        /// <summary>
        /// The ride's points when its checksum (Security/SydenorPointsSecurity.cs over the Unix
        /// start time, the points and the distance) matches, else 0.
        /// </summary>
        private static int CreditedPoints(JsonObject activity)
        {
            JsonNode careerInfo = activity["careerInfo"];
            if (careerInfo == null || !DateTimeOffset.TryParse((string)activity["startUtc"], CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out DateTimeOffset start))
            {
                return 0;
            }
            int points = (int)careerInfo["points"];
            uint t = ~(uint)(start.ToUnixTimeSeconds() / (points + (double)activity["distance"] + 1));
            uint checksum = ((t & 0x0000ffff) << 16) | ((t & 0xffff0000) >> 16);
            return checksum == (uint)careerInfo["pointsChecksum"] ? points : 0;
        }

        private static JsonObject Find(DataStore data, string id)
        {
            return int.TryParse(id, out int activityId)
                ? data.Users.OfType<JsonObject>().SelectMany(u => u["activities"]?.AsArray() ?? new JsonArray())
                    .OfType<JsonObject>().FirstOrDefault(a => (int)a["id"] == activityId) ?? RouteEndpoints.RecordRide(data, activityId)
                : null;
        }

        /// <summary>
        /// The ride of a TrainingRecord: "start" (yyyy-MM-dd HH:mm:ss, UTC), "dist", "track",
        /// "NetRaceID", "racetime", "careerInfo" and the "samples", each with its atrID and "vals" of ordered
        /// "sval" values; a missing value (NaN) is kept as null.
        /// </summary>
        private static JsonObject FromTrainingRecord(XElement record)
        {
            var timeseries = new JsonObject();
            foreach (XElement sample in record.Element("samples")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                timeseries[(string)sample.Attribute("atrID")] = new JsonArray(sample.Element("vals").Elements()
                    .OrderBy(v => (int)v.Attribute("ord"))
                    .Select(v => double.Parse((string)v.Attribute("val"), CultureInfo.InvariantCulture))
                    .Select(v => double.IsNaN(v) ? null : (JsonNode)v).ToArray());
            }
            XElement careerInfo = record.Element("careerInfo");
            DateTime start = DateTime.SpecifyKind(DateTime.Parse((string)record.Element("start"), CultureInfo.InvariantCulture), DateTimeKind.Utc);
            return new JsonObject
            {
                ["routeId"] = (int?)record.Element("track") ?? 0,
                ["eventId"] = (int?)record.Element("NetRaceID") ?? 0,
                ["race"] = ((double?)record.Element("racetime") ?? 0) > 0,
                ["userWeight"] = null,
                ["startUtc"] = start.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                ["distance"] = (double?)record.Element("dist") ?? 0,
                ["careerInfo"] = careerInfo == null ? null : new JsonObject
                {
                    ["points"] = (int)careerInfo.Element("points"),
                    ["pointsChecksum"] = (uint)careerInfo.Element("pointsChecksum")
                },
                ["timeseries"] = timeseries
            };
        }

        private static string Gunzip(string base64)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(base64)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
