// Part of the servers' stand-in: the AR files of the routes (AR data, models, panoramas) under
// /cdn/ar/, the jersey list on the REST API and the jerseys' texture files under /cdn/jerseys/.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// AR/ARManager.cs. A seed route with AR has "ar": {"objects": [{"model", "distance"}],
    /// "panoramas": [{"name", "distance"}], "rear": true for a 360 route}; its AR file (PeldaRia/AR/ARData.cs, gzipped JSON) has a
    /// camera position and heading per frame of the route's video (30 frames a second at 8 m/s),
    /// along the route's points, and the route's objects and panoramas, whose URLs the client
    /// suffixes with "_" and its platform. A seed jersey is {"id", "name", "careerLevel"}; it is
    /// locked while the user has reached fewer career levels. Art files are small placeholders.
    /// </summary>
    public static class ArEndpoints
    {
        private const double VideoFramesPerMetre = 30 / 8.0;
        private static readonly string[] Platforms = { "windows", "osx", "android", "ios", "tvos" };

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // ApiOperationGetJerseyList.cs: [{"id", "name", "careerlevel_order", "gendermask",
            // "locked", "texture_url"}].
            endpoints.MapGet("/user/jersey", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                string origin = context.Request.Scheme + "://" + context.Request.Host;
                lock (data.Sync)
                {
                    int levels = (user["career"]?["history"] as JsonObject)?.Count ?? 0;
                    return WireFormat.Json(new JsonArray(data.Jerseys.OfType<JsonObject>().Select(j => (JsonNode)new JsonObject
                    {
                        ["id"] = (int)j["id"],
                        ["name"] = (string)j["name"],
                        ["careerlevel_order"] = (int?)j["careerLevel"] ?? -1,
                        ["gendermask"] = 3,
                        ["locked"] = ((int?)j["careerLevel"] ?? 0) > levels,
                        ["texture_url"] = origin + "/cdn/jerseys/" + (int)j["id"]
                    }).ToArray()));
                }
            });

            endpoints.MapGet("/cdn/ar/route-{id:int}.json.gz", (HttpContext context, int id) =>
            {
                lock (data.Sync)
                {
                    JsonObject route = data.FindRoute(id);
                    if (!(route?["ar"] is JsonObject ar))
                    {
                        return Results.NotFound();
                    }
                    return Results.Bytes(Gzip(ArFile(route, ar, context.Request.Scheme + "://" + context.Request.Host).ToJsonString()), "application/gzip");
                }
            });

            endpoints.MapGet("/cdn/ar/models/{file}", (string file) =>
                Placeholder(data, file, ar => ar["objects"], "model"));
            endpoints.MapGet("/cdn/ar/panoramas/{file}", (string file) =>
                Placeholder(data, file, ar => ar["panoramas"], "name"));
            endpoints.MapGet("/cdn/jerseys/{id:int}_male_{platform}", (int id, string platform) =>
            {
                lock (data.Sync)
                {
                    bool known = data.Jerseys.Any(j => (int)j["id"] == id);
                    return known && Platforms.Contains(platform) ? Results.Bytes(Encoding.UTF8.GetBytes("jersey " + id), "application/octet-stream") : Results.NotFound();
                }
            });
        }

        private static JsonObject ArFile(JsonObject route, JsonObject ar, string origin)
        {
            JsonArray points = route["points"].AsArray();
            double[][] local = Enumerable.Range(0, points.Count).Select(i => LocalPosition(points, i)).ToArray();
            int frames = (int)Math.Round((double)route["length"] * VideoFramesPerMetre);
            var positions = new JsonNode[frames];
            var rotations = new JsonNode[frames];
            var rotationsRear = new JsonNode[frames];
            int segment = 0;
            for (int frame = 0; frame < frames; frame++)
            {
                double distance = frame / VideoFramesPerMetre;
                while (segment < points.Count - 2 && (double)points[segment + 1]["distance"] <= distance)
                {
                    segment++;
                }
                double[] from = local[segment];
                double[] to = local[segment + 1];
                double start = (double)points[segment]["distance"];
                double run = (double)points[segment + 1]["distance"] - start;
                double t = run > 0 ? Math.Clamp((distance - start) / run, 0, 1) : 0;
                positions[frame] = new JsonArray(Enumerable.Range(0, 3).Select(i => (JsonNode)Math.Round(from[i] + (to[i] - from[i]) * t, 2)).ToArray());
                double heading = Math.Round(Math.Atan2(to[0] - from[0], to[2] - from[2]) * 180 / Math.PI, 2);
                rotations[frame] = new JsonArray(0, heading, 0);
                rotationsRear[frame] = new JsonArray(0, heading + 180, 0);
            }
            return new JsonObject
            {
                ["Route"] = new JsonObject
                {
                    ["CameraPositions"] = new JsonArray(positions),
                    ["CameraRotations"] = new JsonArray(rotations),
                    // A 360 route ("rear": true) is filmed to the rear too.
                    ["CameraRotationsRear"] = (bool?)ar["rear"] == true ? new JsonArray(rotationsRear) : null,
                    ["CameraHeight"] = 1.5,
                    ["RiderScale"] = 1
                },
                ["Objects"] = new JsonArray((ar["objects"] as JsonArray ?? new JsonArray()).Select(o => (JsonNode)new JsonObject
                {
                    // A model of its own is ARObjectType.Custom.
                    ["ObjectTypeId"] = 6,
                    ["Distance"] = (double)o["distance"],
                    ["PositionOffset"] = new JsonArray(0, 0, 0),
                    ["RotationOffset"] = new JsonArray(0, 0, 0),
                    ["Scale"] = new JsonArray(1, 1, 1),
                    ["CustomUrl"] = origin + "/cdn/ar/models/" + (string)o["model"],
                    ["ArName"] = (string)o["model"]
                }).ToArray()),
                ["Panoramas"] = new JsonArray((ar["panoramas"] as JsonArray ?? new JsonArray()).Select(p => (JsonNode)new JsonObject
                {
                    ["name"] = (string)p["name"],
                    ["url"] = origin + "/cdn/ar/panoramas/" + (string)p["name"],
                    ["frame"] = (double)p["distance"] * VideoFramesPerMetre,
                    ["matrix"] = new JsonArray(Enumerable.Range(0, 16).Select(i => (JsonNode)(i % 5 == 0 ? 1 : 0)).ToArray())
                }).ToArray())
            };
        }

        /// <summary>
        /// The route point in metres from the first point: east, up, north.
        /// </summary>
        private static double[] LocalPosition(JsonArray points, int index)
        {
            double lat0 = (double)points[0]["lat"];
            JsonNode point = points[index];
            return new[]
            {
                ((double)point["lon"] - (double)points[0]["lon"]) * 111320 * Math.Cos(lat0 * Math.PI / 180),
                (double)point["elevation"] - (double)points[0]["elevation"],
                ((double)point["lat"] - lat0) * 110540
            };
        }

        /// <summary>
        /// The file "NAME_PLATFORM" of a name that a route's AR data lists.
        /// </summary>
        private static IResult Placeholder(DataStore data, string file, Func<JsonObject, JsonNode> list, string nameField)
        {
            int split = file.LastIndexOf('_');
            if (split < 0 || !Platforms.Contains(file.Substring(split + 1)))
            {
                return Results.NotFound();
            }
            string name = file.Substring(0, split);
            lock (data.Sync)
            {
                bool known = data.Routes.Select(r => r["ar"] as JsonObject).Where(ar => ar != null)
                    .Any(ar => (list(ar) as JsonArray ?? new JsonArray()).Any(item => (string)item[nameField] == name));
                return known ? Results.Bytes(Encoding.UTF8.GetBytes("ar " + name), "application/octet-stream") : Results.NotFound();
            }
        }

        internal static byte[] Gzip(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }
    }
}
