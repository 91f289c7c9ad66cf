// Part of the servers' stand-in: maps the companion-app hub at /hub, for users with a valid access
// token only.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public static class CompAppHubEndpoints
    {
        public const string UserIdItem = "compAppUserId";

        private static readonly PathString HubPath = new PathString("/hub");

        /// <summary>
        /// SignalR and the phone's side; before the application is built.
        /// </summary>
        public static void AddServices(IServiceCollection services)
        {
            services.AddSignalR();
            services.AddSingleton<CompAppHubPhone>();
        }

        /// <summary>
        /// Every request under /hub (negotiate and connect) needs "Authorization: Bearer TOKEN" of
        /// a user, as the other endpoints do: else 401. The user's id is kept for the hub.
        /// </summary>
        public static void Map(WebApplication app, TokenIssuer tokens)
        {
            app.Use((context, next) =>
            {
                if (!context.Request.Path.StartsWithSegments(HubPath))
                {
                    return next(context);
                }
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return context.Response.CompleteAsync();
                }
                context.Items[UserIdItem] = (int)user["id"];
                return next(context);
            });
            app.MapHub<CompAppHub>(HubPath.Value);
        }
    }
}
