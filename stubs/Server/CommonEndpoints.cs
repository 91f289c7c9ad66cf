// Part of the servers' stand-in: what all its areas share - paths with doubled slashes, the API
// check's HEAD request and the answer to unknown routes.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    public static class CommonEndpoints
    {
        private static readonly Regex RepeatedSlashes = new Regex("/{2,}");

        /// <summary>
        /// Some clients join a base URL that ends in '/' with a path that starts with one, so
        /// doubled slashes are made single before routing.
        /// </summary>
        public static void UseSingleSlashes(IApplicationBuilder app)
        {
            app.Use((context, next) =>
            {
                string path = context.Request.Path.Value;
                if (path != null && path.Contains("//"))
                {
                    context.Request.Path = new PathString(RepeatedSlashes.Replace(path, "/"));
                }
                return next(context);
            });
        }

        public static void Map(IEndpointRouteBuilder endpoints)
        {
            // The network check sends HEAD to a server's base URL and needs only a success status.
            foreach (string basePath in new[] { "/", "/cdn", "/com", "/web" })
            {
                endpoints.MapMethods(basePath, new[] { HttpMethods.Head }, () => Results.Ok());
            }

            endpoints.MapFallback("{**path}", (HttpContext context) =>
                ApiErrors.NotFound("Not found: " + context.Request.Method + " " + context.Request.Path));
        }
    }
}
