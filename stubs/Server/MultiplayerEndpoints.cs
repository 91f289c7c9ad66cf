// Part of the servers' stand-in: the gateway's multiplayer server info, and the multiplayer
// server it names.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Sydenor.Server
{
    /// <summary>
    /// Event/ApiGatewayOperationGetMultiplayerServer.cs: one MultiplayerServer serves every route
    /// and event; it runs while the app does, and counts the riders on each route.
    /// </summary>
    public static class MultiplayerEndpoints
    {
        /// <summary>
        /// Maps the endpoints; the server is the one that the routes' and events' answers ask.
        /// </summary>
        public static MultiplayerServer Map(WebApplication app, DataStore data, TokenIssuer tokens)
        {
            var server = new MultiplayerServer();
            app.Lifetime.ApplicationStopping.Register(server.Dispose);

            // sport, routeId or eventId: {"connectionString": "host:port", "connectionLimitation"}.
            app.MapGet("/multiplayer/server", (HttpContext context) =>
            {
                IQueryCollection query = context.Request.Query;
                bool known = int.TryParse(query["eventId"], out int eventId)
                    ? data.FindEvent(eventId) != null
                    : int.TryParse(query["routeId"], out int routeId) && data.FindRoute(routeId) != null;
                if (!known)
                {
                    return ApiErrors.NotFound("No such route or event");
                }
                return WireFormat.Json(new JsonObject
                {
                    ["connectionString"] = server.ConnectionString,
                    ["connectionLimitation"] = "None"
                });
            });

            // Route/ApiGatewayOperationRidersCount.cs: routeId.
            app.MapGet("/multiplayer/riders/count", (HttpContext context) =>
            {
                if (tokens.UserOf(context.Request) == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                int.TryParse(context.Request.Query["routeId"], out int routeId);
                return WireFormat.Json(new JsonObject { ["count"] = server.RidersOn(routeId) });
            });
            return server;
        }
    }
}
