// Part of the servers' stand-in: the workout catalogue and the user's own workouts on the REST API.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Workout/ApiOperation*.cs: every call needs the user's token and names its workout by
    /// intervalid. A user sees the public workouts (author_id 0) and the own ones; only own ones
    /// can be renamed, changed or deleted. A workout that is not there answers code 4058.
    /// </summary>
    public static class WorkoutEndpoints
    {
        private const int RecordNotFoundCode = 4058;
        private const int TrainingWorkoutKind = 1;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // ApiOperationGetWorkoutCategories.cs: [{"id", "name", "suitableforcycling",
            // "suitableforrunning"}].
            endpoints.MapGet("/interval/categories", (HttpContext context) =>
            {
                if (tokens.UserOf(context.Request) == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    var categories = new JsonArray(data.WorkoutCategories.Select(c =>
                    {
                        var category = (JsonObject)c.DeepClone();
                        category.Remove("lists");
                        return (JsonNode)category;
                    }).ToArray());
                    return WireFormat.Json(categories);
                }
            });

            // ApiOperationGetWorkoutList.cs: category, name (part of the name, any case), limit and
            // intervaltypeid (a JSON array of WorkoutKind numbers); the workouts without their
            // steps.
            endpoints.MapGet("/interval/list", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                int? categoryId = Int(p, "category");
                p.TryGetValue("name", out string name);
                int[] kinds = p.TryGetValue("intervaltypeid", out string kindsText) ? JsonSerializer.Deserialize<int[]>(kindsText) : null;
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    JsonObject category = categoryId.HasValue
                        ? data.WorkoutCategories.OfType<JsonObject>().FirstOrDefault(c => (int)c["id"] == categoryId.Value)
                        : null;
                    IEnumerable<JsonObject> found = data.Workouts.OfType<JsonObject>()
                        .Where(w => IsVisible(w, userId))
                        .Where(w => kinds == null || kinds.Contains((int?)w["kind"] ?? TrainingWorkoutKind))
                        .Where(w => string.IsNullOrEmpty(name) || ((string)w["name"]).Contains(name, StringComparison.OrdinalIgnoreCase))
                        .Where(w => !categoryId.HasValue || IsInCategory(w, category, userId));
                    if (Int(p, "limit") is int limit && limit > 0)
                    {
                        found = found.Take(limit);
                    }
                    return WireFormat.Json(new JsonArray(found.Select(w => (JsonNode)WorkoutWire.ToWire(w, userId, false)).ToArray()));
                }
            });

            // ApiOperationGetWorkout.cs: the workout with its steps.
            endpoints.MapGet("/interval/detail", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, false,
                (workout, userId, p) => WireFormat.Json(WorkoutWire.ToWire(workout, userId, true)))));

            // ApiOperationUpdateWorkout.cs: interval, a JSON object {name, description, intervals,
            // instructions}, replaces them.
            endpoints.MapPut("/interval/detail", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, true, (workout, userId, p) =>
            {
                JsonObject change = p.TryGetValue("interval", out string text) ? JsonNode.Parse(text) as JsonObject : null;
                if (change == null)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "No interval given");
                }
                foreach (string field in new[] { "name", "description", "intervals", "instructions" })
                {
                    if (change[field] != null)
                    {
                        workout[field] = change[field].DeepClone();
                    }
                }
                JsonObject author = data.FindUser(userId);
                WorkoutWire.SetFigures(workout, WorkoutWire.Number(author["ftp"], 200), WorkoutWire.Number(author["weight"], 75));
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // ApiOperationDeleteWorkout.cs.
            endpoints.MapDelete("/interval/detail", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, true, (workout, userId, p) =>
            {
                data.Workouts.Remove(workout);
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // ApiOperationFavouriteWorkout.cs: POST adds the workout to the user's favourites,
            // DELETE takes it out.
            endpoints.MapPost("/interval/link", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, false, (workout, userId, p) =>
            {
                if (!WorkoutWire.IsFavourite(workout, userId))
                {
                    workout["favouriteOf"] ??= new JsonArray();
                    workout["favouriteOf"].AsArray().Add(userId);
                }
                return WireFormat.Json(JsonValue.Create(true));
            })));
            endpoints.MapDelete("/interval/link", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, false, (workout, userId, p) =>
            {
                JsonArray favouriteOf = workout["favouriteOf"]?.AsArray();
                favouriteOf?.Remove(favouriteOf.FirstOrDefault(id => (int)id == userId));
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // ApiOperationRenameWorkout.cs: name is a JSON string (JsonConvertor.Format); plain text
            // is taken as it is.
            endpoints.MapPost("/interval/rename", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, true, (workout, userId, p) =>
            {
                string name = JsonText(p.GetValueOrDefault("name"));
                if (string.IsNullOrWhiteSpace(name))
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "No name given");
                }
                workout["name"] = name.Trim();
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // ApiOperationGetWorkoutEfforts.cs: the rides of the workout by the user of nickname
            // (else the signed-in user), ordered by date (orderdir asc or desc), up to limit;
            // [{"id", "date", "duration", "tss", "if"}].
            endpoints.MapGet("/interval/passes", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, false, (workout, userId, p) =>
            {
                JsonObject rider = p.TryGetValue("nickname", out string nickname) ? data.FindUserByUsername(nickname) : data.FindUser(userId);
                int riderId = (int?)rider?["id"] ?? -1;
                IEnumerable<JsonObject> efforts = data.WorkoutEfforts.OfType<JsonObject>()
                    .Where(e => (int)e["userId"] == riderId && (int)e["workoutId"] == (int)workout["id"]);
                efforts = p.GetValueOrDefault("orderdir") == "asc"
                    ? efforts.OrderBy(e => (string)e["date"], StringComparer.Ordinal)
                    : efforts.OrderByDescending(e => (string)e["date"], StringComparer.Ordinal);
                if (Int(p, "limit") is int limit && limit > 0)
                {
                    efforts = efforts.Take(limit);
                }
                return WireFormat.Json(new JsonArray(efforts.Select(e =>
                {
                    var effort = (JsonObject)e.DeepClone();
                    effort.Remove("userId");
                    effort.Remove("workoutId");
                    return (JsonNode)effort;
                }).ToArray()));
            })));

            // ApiOperationImportWorkout.cs: file (the file gzipped, in base64) and filename; read
            // by WorkoutFile and kept as the user's own workout. The same workout imported again
            // is not made twice. Answers {"isnew", "interval"}.
            endpoints.MapPost("/interval/import", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                string content;
                try
                {
                    content = Gunzip(p.GetValueOrDefault("file"));
                }
                catch (Exception e) when (e is FormatException || e is InvalidDataException || e is ArgumentNullException)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "The file is not gzipped base64: " + e.Message);
                }
                JsonObject imported = WorkoutFile.Read(p.GetValueOrDefault("filename"), content, out string problem);
                if (imported == null)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, problem);
                }
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    JsonObject workout = FindOwnCopy(data, userId, imported);
                    bool isNew = workout == null;
                    workout ??= AddOwnWorkout(data, user, imported);
                    return WireFormat.Json(new JsonObject
                    {
                        ["isnew"] = isNew,
                        ["interval"] = WorkoutWire.ToWire(workout, userId, true)
                    });
                }
            });
        }

        /// <summary>
        /// Keeps the workout as the user's own training workout, with its figures; call under the
        /// data's lock.
        /// </summary>
        public static JsonObject AddOwnWorkout(DataStore data, JsonObject user, JsonObject imported)
        {
            var workout = new JsonObject
            {
                ["id"] = data.Workouts.OfType<JsonObject>().Select(w => (int)w["id"]).Where(id => id < 90000).DefaultIfEmpty(0).Max() + 1,
                ["kind"] = TrainingWorkoutKind,
                ["categories"] = new JsonArray(),
                ["favouriteOf"] = new JsonArray(),
                ["name"] = imported["name"]?.DeepClone(),
                ["type"] = imported["type"]?.DeepClone(),
                ["certification"] = 0,
                ["author_id"] = (int)user["id"],
                ["author_name"] = (string)user["username"],
                ["description"] = imported["description"]?.DeepClone(),
                ["video_preview_url"] = null,
                ["video_url"] = null,
                ["promo_picture_url"] = null,
                ["recommended_route_id"] = 0,
                ["intervals"] = imported["intervals"]?.DeepClone() ?? new JsonArray(),
                ["instructions"] = imported["instructions"]?.DeepClone() ?? new JsonArray()
            };
            WorkoutWire.SetFigures(workout, WorkoutWire.Number(user["ftp"], 200), WorkoutWire.Number(user["weight"], 75));
            data.Workouts.Add(workout);
            return workout;
        }

        private static JsonObject FindOwnCopy(DataStore data, int userId, JsonObject imported)
        {
            return data.Workouts.OfType<JsonObject>().FirstOrDefault(w => (int?)w["author_id"] == userId
                && (string)w["name"] == (string)imported["name"]
                && JsonNode.DeepEquals(w["intervals"], imported["intervals"]));
        }

        /// <summary>
        /// Reads the parameters, finds the workout of intervalid among those the user sees (and,
        /// with own, among the user's own ones) and runs the action under the data's lock.
        /// </summary>
        private static async Task<IResult> WithWorkoutAsync(HttpContext context, DataStore data, TokenIssuer tokens, bool own,
            Func<JsonObject, int, Dictionary<string, string>, IResult> action)
        {
            JsonObject user = tokens.UserOf(context.Request);
            if (user == null)
            {
                return TokenIssuer.Unauthorized();
            }
            Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
            int? workoutId = Int(p, "intervalid");
            lock (data.Sync)
            {
                int userId = (int)user["id"];
                JsonObject workout = workoutId.HasValue ? data.FindWorkout(workoutId.Value) : null;
                if (workout == null || !IsVisible(workout, userId))
                {
                    return WireFormat.Error(StatusCodes.Status404NotFound, RecordNotFoundCode, "No workout " + workoutId);
                }
                if (own && (int?)workout["author_id"] != userId)
                {
                    return ApiErrors.Error(StatusCodes.Status403Forbidden, "Only the author can change workout " + workoutId);
                }
                return action(workout, userId, p);
            }
        }

        private static bool IsVisible(JsonObject workout, int userId)
        {
            int author = (int?)workout["author_id"] ?? 0;
            return author == 0 || author == userId;
        }

        private static bool IsInCategory(JsonObject workout, JsonObject category, int userId)
        {
            switch ((string)category?["lists"])
            {
                case "favourites":
                    return WorkoutWire.IsFavourite(workout, userId);
                case "own":
                    return (int?)workout["author_id"] == userId;
                default:
                    return category != null && (workout["categories"]?.AsArray().Any(id => (int)id == (int)category["id"]) ?? false);
            }
        }

        private static int? Int(Dictionary<string, string> p, string name)
        {
            return p.TryGetValue(name, out string text) && int.TryParse(text, out int value) ? value : (int?)null;
        }

        /// <summary>
        /// The string of a JSON string literal; other text as it is.
        /// </summary>
        private static string JsonText(string text)
        {
            if (text != null && text.StartsWith("\"", StringComparison.Ordinal))
            {
                try
                {
                    return JsonSerializer.Deserialize<string>(text);
                }
                catch (JsonException)
                {
                    // Not a whole literal: taken as plain text.
                }
            }
            return text;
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
