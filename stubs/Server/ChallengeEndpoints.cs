// Part of the servers' stand-in: the challenges on the REST API and the personal (trial)
// challenge on the gateway.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Every call needs the user's token. A seed challenge is {"id", "title", "descShort",
    /// "status", "dateFrom", "dateTo", "careerPoints", "signed" (user ids), "completed" (user
    /// ids)}; the wire form has ChallengeData's DataMember names with the user's "isSigned" and
    /// "isCompleted".
    /// </summary>
    public static class ChallengeEndpoints
    {
        private static readonly string[] WireFields = { "id", "title", "descShort", "logoUrl", "status", "dateFrom", "dateTo", "careerPoints" };

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // ApiOperationGetChallenges.cs.
            endpoints.MapGet("/challenge/list", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    int userId = (int)user["id"];
                    return WireFormat.Json(new JsonArray(data.Challenges.OfType<JsonObject>().Select(c =>
                    {
                        JsonObject wire = Copy(c);
                        wire["isSigned"] = Has(c["signed"], userId);
                        wire["isCompleted"] = Has(c["completed"], userId);
                        return (JsonNode)wire;
                    }).ToArray()));
                }
            });

            // ApiOperationRegisterChallenge.cs: challengeid; a finished challenge takes nobody.
            endpoints.MapPost("/challenge/register", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> p = await WireFormat.ReadParamsAsync(context.Request);
                int id = p.TryGetValue("challengeid", out string text) && int.TryParse(text, out int number) ? number : 0;
                lock (data.Sync)
                {
                    JsonObject challenge = data.Challenges.OfType<JsonObject>().FirstOrDefault(c => (int)c["id"] == id);
                    if (challenge == null)
                    {
                        return ApiErrors.NotFound("Challenge not found: " + id);
                    }
                    if ((string)challenge["status"] == "Finished")
                    {
                        return ApiErrors.Error(StatusCodes.Status400BadRequest, "The challenge has finished");
                    }
                    int userId = (int)user["id"];
                    if (!Has(challenge["signed"], userId))
                    {
                        challenge["signed"] ??= new JsonArray();
                        challenge["signed"].AsArray().Add(userId);
                    }
                    return WireFormat.Json(JsonValue.Create(true));
                }
            });

            // TrialChallengeApiGatewayOperation.cs: the trial challenge with its tasks
            // {"id", "orderingKey", "ghostsCount", "type", "routeId", "workoutId", "imageUrl",
            // "detailUrl"}.
            endpoints.MapGet("/personal-challenges/tasks", (HttpContext context) =>
            {
                if (tokens.UserOf(context.Request) == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    JsonObject wire = (JsonObject)data.TrialChallenge.DeepClone();
                    wire.Remove("completed");
                    return WireFormat.Json(wire);
                }
            });

            // SaveTrialChallengeTaskCompletedApiOperation.cs: records the task as the user's.
            endpoints.MapPost("/personal-challenges/tasks/{taskId}/complete", (HttpContext context, string taskId) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    JsonObject challenge = data.TrialChallenge;
                    if (!challenge["tasks"].AsArray().Any(t => (string)t["id"] == taskId))
                    {
                        return ApiErrors.NotFound("Task not found: " + taskId);
                    }
                    challenge["completed"] ??= new JsonObject();
                    JsonObject completed = challenge["completed"].AsObject();
                    string key = ((int)user["id"]).ToString(CultureInfo.InvariantCulture);
                    completed[key] ??= new JsonArray();
                    if (!completed[key].AsArray().Any(t => (string)t == taskId))
                    {
                        completed[key].AsArray().Add(taskId);
                    }
                    return Results.Ok();
                }
            });
        }

        private static JsonObject Copy(JsonObject challenge)
        {
            var wire = new JsonObject();
            foreach (string field in WireFields)
            {
                wire[field] = challenge[field]?.DeepClone();
            }
            return wire;
        }

        private static bool Has(JsonNode ids, int userId)
        {
            return ids is JsonArray array && array.Any(i => (int)i == userId);
        }
    }
}
