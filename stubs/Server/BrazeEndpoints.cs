// Part of the servers' stand-in: the Braze marketing service that the Braze Web SDK stand-in (stubs/Appboy/BrazeWebSdkPage) reaches under /braze/.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// The Braze user id is the user's firebaseUid. POST /braze/sessions {"userId"} starts a session
    /// and answers the in-app messages held for the user (the user's "inAppMessages": triggerId,
    /// header, message, imageUrl, buttons of id, text, clickAction, uri). POST /braze/events
    /// {"userId", "type": "impression"|"click"|"custom", ...} appends the body to the user's
    /// "brazeEvents". An unknown user answers 404.
    /// </summary>
    public static class BrazeEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data)
        {
            endpoints.MapPost("/braze/sessions", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                JsonObject user = data.FindUserByFirebaseUid((string)body["userId"]);
                lock (data.Sync)
                {
                    return user == null ? ApiErrors.NotFound("No Braze user") : WireFormat.Json(user["inAppMessages"]?.DeepClone() ?? new JsonArray());
                }
            });

            endpoints.MapPost("/braze/events", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                JsonObject user = data.FindUserByFirebaseUid((string)body["userId"]);
                lock (data.Sync)
                {
                    if (user == null)
                    {
                        return ApiErrors.NotFound("No Braze user");
                    }
                    if (user["brazeEvents"] == null)
                    {
                        user["brazeEvents"] = new JsonArray();
                    }
                    user["brazeEvents"].AsArray().Add(body);
                    return Results.NoContent();
                }
            });
        }
    }
}
