// Part of the servers' stand-in: the recommendation service (Recombee) that stubs/Recombee asks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Under /recombee/ (the client's ServiceUrl), as stubs/Recombee/ApiClient/RecombeeClient.cs
    /// documents: items like a route are the other catalogued routes (those in a category) of its
    /// sports, in id order from the one after it; a recommendation's next items continue that list.
    /// </summary>
    public static class RecombeeEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data)
        {
            var pending = new Dictionary<string, Queue<int>>();

            // Every databaseId reaches the same routes here, while Recombee keeps each database's
            // items apart; Recombee also requires a targetUserId for this call, which this stub
            // never reads.
            endpoints.MapPost("/recombee/{databaseId}/recomms/items/{itemId}/items", async (HttpContext context, string itemId) =>
            {
                JsonObject request = await WireFormat.ReadJsonAsync(context.Request);
                int count = (int?)request["count"] ?? 1;
                bool properties = (bool?)request["returnProperties"] ?? false;
                int routeId = itemId.StartsWith("route-", StringComparison.Ordinal) && int.TryParse(itemId.Substring(6), out int id) ? id : 0;
                lock (data.Sync)
                {
                    JsonObject route = data.Routes.OfType<JsonObject>().FirstOrDefault(r => (int)r["id"] == routeId);
                    if (route == null)
                    {
                        return ApiErrors.NotFound("Item not found: " + itemId);
                    }
                    List<int> similar = data.Routes.OfType<JsonObject>()
                        .Where(r => (int)r["id"] != routeId && (r["categories"] as JsonArray)?.Count > 0 && Shares(r, route, "cycling") | Shares(r, route, "running"))
                        .Select(r => (int)r["id"])
                        .OrderBy(i => i > routeId ? 0 : 1).ThenBy(i => i)
                        .ToList();
                    string recommId = Guid.NewGuid().ToString("N");
                    pending[recommId] = new Queue<int>(similar);
                    return Answer(data, recommId, pending[recommId], count, properties);
                }
            });

            endpoints.MapPost("/recombee/{databaseId}/recomms/next/items/{recommId}", async (HttpContext context, string recommId) =>
            {
                JsonObject request = await WireFormat.ReadJsonAsync(context.Request);
                int count = (int?)request["count"] ?? 1;
                lock (data.Sync)
                {
                    if (!pending.TryGetValue(recommId, out Queue<int> left))
                    {
                        return ApiErrors.NotFound("Recommendation not found: " + recommId);
                    }
                    // Recombee's next-items call keeps the settings of the request that made the
                    // recommId, so values come back only if that request asked for them; this stub
                    // always returns them.
                    return Answer(data, recommId, left, count, true);
                }
            });
        }

        private static bool Shares(JsonObject route, JsonObject other, string sport)
        {
            return ((bool?)route[sport] ?? false) && ((bool?)other[sport] ?? false);
        }

        private static IResult Answer(DataStore data, string recommId, Queue<int> left, int count, bool properties)
        {
            var recomms = new JsonArray();
            while (recomms.Count < count && left.Count > 0)
            {
                JsonObject route = data.Routes.OfType<JsonObject>().First(r => (int)r["id"] == left.Peek());
                var item = new JsonObject { ["id"] = "route-" + left.Dequeue() };
                if (properties)
                {
                    item["values"] = new JsonObject
                    {
                        ["sydenorId"] = (int)route["id"],
                        ["name"] = (string)route["name"],
                        ["entityType"] = "route",
                        ["distanceInMeters"] = (double)route["length"]
                    };
                }
                recomms.Add(item);
            }
            return WireFormat.Json(new JsonObject { ["recommId"] = recommId, ["recomms"] = recomms });
        }
    }
}
