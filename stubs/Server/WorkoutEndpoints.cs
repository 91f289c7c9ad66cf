// Part of the servers' stand-in: the workout catalogue and the user's own workouts on the REST API.
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// intervalid. A user sees the public workouts (author_id 0) and the own ones. A workout
    /// that is not there answers code 4058.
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
            endpoints.MapGet("/interval/detail", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens,
                (workout, userId, p) => WireFormat.Json(WorkoutWire.ToWire(workout, userId, true)))));

            // ApiOperationFavouriteWorkout.cs: POST adds the workout to the user's favourites,
            // DELETE takes it out.
            endpoints.MapPost("/interval/link", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, (workout, userId, p) =>
            {
                if (!WorkoutWire.IsFavourite(workout, userId))
                {
                    workout["favouriteOf"] ??= new JsonArray();
                    workout["favouriteOf"].AsArray().Add(userId);
                }
                return WireFormat.Json(JsonValue.Create(true));
            })));
            endpoints.MapDelete("/interval/link", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, (workout, userId, p) =>
            {
                JsonArray favouriteOf = workout["favouriteOf"]?.AsArray();
                favouriteOf?.Remove(favouriteOf.FirstOrDefault(id => (int)id == userId));
                return WireFormat.Json(JsonValue.Create(true));
            })));

            // ApiOperationGetWorkoutEfforts.cs: the rides of the workout by the user of nickname
            // (else the signed-in user), ordered by date (orderdir asc or desc), up to limit;
            // [{"id", "date", "duration", "tss", "if"}].
            endpoints.MapGet("/interval/passes", (Func<HttpContext, Task<IResult>>)(context => WithWorkoutAsync(context, data, tokens, (workout, userId, p) =>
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

        /// <summary>
        /// Reads the parameters, finds the workout of intervalid among those the user sees and runs
        /// the action under the data's lock.
        /// </summary>
        private static async Task<IResult> WithWorkoutAsync(HttpContext context, DataStore data, TokenIssuer tokens,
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
    }
}
