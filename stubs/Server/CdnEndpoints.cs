// Part of the servers' stand-in: the CDN's JSON files, under /cdn/.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Net.Http.Headers;

namespace Sydenor.Server
{
    /// <summary>
    /// Files that the client reads from AppConfig.CdnUrl. Each answer carries an ETag made from
    /// its content, and a request whose If-None-Match holds that ETag gets 304 with no body.
    /// </summary>
    public static class CdnEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data)
        {
            string[] methods = { HttpMethods.Get, HttpMethods.Head };

            // Updater/Api/AppVersionInfoApiGatewayOperation.cs
            endpoints.MapMethods("/cdn/app-versions.json", methods,
                (HttpContext context) => File(context, data, data.AppVersions));

            // Common/Misc/CustomerCare/CustomerCareInfoDataCdnOperation.cs
            endpoints.MapMethods("/cdn/contact/support_contact.json", methods,
                (HttpContext context) => File(context, data, data.SupportContact));

            // Career/Levels/CareerLevelsCdnOperation.cs: the main levels with their sublevels.
            endpoints.MapMethods("/cdn/career/levels.json", methods,
                (HttpContext context) => File(context, data, data.CareerLevels));
        }

        private static IResult File(HttpContext context, DataStore data, JsonNode content)
        {
            byte[] body = Encoding.UTF8.GetBytes(data.ToJson(content));
            string etag = "\"" + Convert.ToHexString(SHA256.HashData(body)).Substring(0, 32).ToLowerInvariant() + "\"";
            context.Response.Headers.ETag = etag;

            string ifNoneMatch = context.Request.Headers.IfNoneMatch;
            if (ifNoneMatch != null && (ifNoneMatch.Trim() == "*" || ifNoneMatch.Contains(etag)))
            {
                return Results.StatusCode(StatusCodes.Status304NotModified);
            }
            return Results.Bytes(body, "application/json");
        }
    }
}
