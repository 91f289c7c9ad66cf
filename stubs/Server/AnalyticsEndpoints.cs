// Part of the servers' stand-in: the analytics collect endpoint (the ini's GaUrl).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// POST /ga/collect takes a JSON body of events (client_id, user_id, user_properties, events)
    /// and answers 204, keeping the body in DataStore.AnalyticsCollected. While
    /// DataStore.AnalyticsDown is set it answers 404, as if the endpoint were not there, and keeps
    /// nothing.
    /// </summary>
    public static class AnalyticsEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data)
        {
            endpoints.MapPost("/ga/collect", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                lock (data.Sync)
                {
                    if (data.AnalyticsDown)
                    {
                        return ApiErrors.NotFound("The collect endpoint is down");
                    }
                    data.AnalyticsCollected.Add(body);
                    return Results.NoContent();
                }
            });
        }
    }
}
