// Part of the servers' stand-in: the user's TrainingPeaks workouts of the day on the REST API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// TrainingPeaks/ApiOperation*.cs. The seeded planned workouts count as today's. A user whose
    /// "trainingPeaksConnected" is not true gets code 5010 (not connected).
    /// </summary>
    public static class TrainingPeaksEndpoints
    {
        private const int NotConnectedCode = 5010;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // ApiOperationGetTrainingPeaksWorkoutsOfDay.cs: userid and include_unsupported (1 or 0);
            // [{"id", "completed", "ftp_tp", "interval"}].
            endpoints.MapGet("/user/interval/tpwodlist", (Func<HttpContext, Task<IResult>>)(context => WithConnectedUserAsync(context, data, tokens, (user, p) =>
            {
                bool includeUnsupported = p.GetValueOrDefault("include_unsupported") == "1";
                IEnumerable<JsonNode> planned = PlannedOf(data, user)
                    .Where(w => includeUnsupported || ((bool?)w["supported"] ?? true))
                    .Select(w => (JsonNode)new JsonObject
                    {
                        ["id"] = w["id"].DeepClone(),
                        ["completed"] = w["completed"]?.DeepClone(),
                        ["ftp_tp"] = w["ftp_tp"]?.DeepClone(),
                        ["interval"] = w["interval"].DeepClone()
                    });
                return WireFormat.Json(new JsonArray(planned.ToArray()));
            })));

            // ApiOperationImportTrainingPeaksWorkout.cs: userid and wodid; the planned workout
            // becomes the user's own workout (once); answers {"interval": {...}}.
            endpoints.MapGet("/user/interval/tpwodimport", (Func<HttpContext, Task<IResult>>)(context => WithConnectedUserAsync(context, data, tokens, (user, p) =>
            {
                int.TryParse(p.GetValueOrDefault("wodid"), out int wodId);
                JsonObject planned = PlannedOf(data, user).FirstOrDefault(w => (int)w["id"] == wodId);
                if (planned == null)
                {
                    return ApiErrors.NotFound("No planned workout " + wodId);
                }
                if (!((bool?)planned["supported"] ?? true))
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "Planned workout " + wodId + " cannot be ridden in the app");
                }
                // A repeated import finds the workout this user already got with this
                // trainingPeaksWodId and answers with it, so no second copy is added.
                JsonObject workout = data.Workouts.OfType<JsonObject>().FirstOrDefault(w => (int?)w["trainingPeaksWodId"] == wodId && (int?)w["author_id"] == (int)user["id"]);
                if (workout == null)
                {
                    workout = WorkoutEndpoints.AddOwnWorkout(data, user, planned["interval"].AsObject());
                    workout["trainingPeaksWodId"] = wodId;
                }
                return WireFormat.Json(new JsonObject { ["interval"] = WorkoutWire.ToWire(workout, (int)user["id"], true) });
            })));
        }

        private static IEnumerable<JsonObject> PlannedOf(DataStore data, JsonObject user)
        {
            return data.TrainingPeaksWorkouts.OfType<JsonObject>().Where(w => (int)w["userId"] == (int)user["id"]);
        }

        /// <summary>
        /// Runs the action under the data's lock for the signed-in user when TrainingPeaks is
        /// connected.
        /// </summary>
        private static async Task<IResult> WithConnectedUserAsync(HttpContext context, DataStore data, TokenIssuer tokens,
            Func<JsonObject, Dictionary<string, string>, IResult> action)
        {
            JsonObject user = tokens.UserOf(context.Request);
            if (user == null)
            {
                return TokenIssuer.Unauthorized();
            }
            Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
            lock (data.Sync)
            {
                // Being connected means only this flag on the user record; no TrainingPeaks
                // account or token is looked up.
                if (!((bool?)user["trainingPeaksConnected"] ?? false))
                {
                    return WireFormat.Error(StatusCodes.Status403Forbidden, NotConnectedCode, "TrainingPeaks is not connected");
                }
                return action(user, p);
            }
        }
    }
}
