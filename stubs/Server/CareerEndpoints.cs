// Part of the servers' stand-in: the user's career on the API gateway.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Career/*ApiGatewayOperation.cs, in camelCase names; all need the user's token. A user keeps
    /// the career in "career": points, coefficient, careerFtp, history (level id to the UTC time
    /// it was reached) and achievements (progress by achievement id). A user without one has no
    /// points yet. The level tree is a CDN file (CdnEndpoints).
    /// </summary>
    public static class CareerEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // CareerInfo/CareerInfoApiGatewayOperation.cs: {"id" (the user's), "sydenorPointsOverall",
            // "sydenorPointsSpendable", "sydenorPointsCoefficient", "careerFtp", "history"}.
            endpoints.MapGet("/career/info", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    JsonObject career = user["career"] as JsonObject;
                    return WireFormat.Json(new JsonObject
                    {
                        ["id"] = user["id"].DeepClone(),
                        ["sydenorPointsOverall"] = career?["sydenorPointsOverall"]?.DeepClone() ?? 0,
                        ["sydenorPointsSpendable"] = career?["sydenorPointsSpendable"]?.DeepClone() ?? 0,
                        ["sydenorPointsCoefficient"] = career?["sydenorPointsCoefficient"]?.DeepClone() ?? 1.0,
                        ["careerFtp"] = career?["careerFtp"]?.DeepClone() ?? user["ftp"]?.DeepClone(),
                        ["history"] = career?["history"]?.DeepClone() ?? new JsonObject()
                    });
                }
            });

            // Histogram/CareerHistogramApiGatewayOperation.cs: {"levels", "percentiles"}.
            endpoints.MapGet("/career/histogram", (HttpContext context) =>
            {
                if (tokens.UserOf(context.Request) == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    return WireFormat.Json(data.CareerHistogram.DeepClone());
                }
            });

            // Achievements/CareerAchievementsApiGatewayOperation.cs: every achievement with the
            // progress of the user of firebaseUid - "userId", and "startedAt", "unlockedAt" and
            // "goalsProgress" where the user has them.
            endpoints.MapGet("/career/achievements/{firebaseUid}", (HttpContext context, string firebaseUid) =>
            {
                if (tokens.UserOf(context.Request) == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                JsonObject owner = data.FindUserByFirebaseUid(firebaseUid);
                if (owner == null)
                {
                    return ApiErrors.NotFound("No user " + firebaseUid);
                }
                lock (data.Sync)
                {
                    JsonObject progress = owner["career"]?["achievements"] as JsonObject;
                    return WireFormat.Json(new JsonArray(data.CareerAchievements.OfType<JsonObject>().Select(definition =>
                    {
                        var achievement = (JsonObject)definition.DeepClone();
                        achievement["userId"] = owner["id"].DeepClone();
                        if (progress?[(string)definition["id"]] is JsonObject own)
                        {
                            foreach (var field in own)
                            {
                                achievement[field.Key] = field.Value?.DeepClone();
                            }
                        }
                        return (JsonNode)achievement;
                    }).ToArray()));
                }
            });
        }
    }
}
