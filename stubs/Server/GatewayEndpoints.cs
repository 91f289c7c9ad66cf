// Part of the servers' stand-in: the API gateway, at the root of the port.
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Endpoints that the client reaches through AppConfig.ApiGatewayUrl.
    /// </summary>
    public static class GatewayEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data)
        {
            // Feature/FeatureApiGatewayOperation.cs: body {"userId": n}, or {} with no user;
            // answers a JSON array of feature flag names.
            endpoints.MapPost("/features", async (HttpContext context) =>
            {
                int? userId = await ReadUserIdAsync(context.Request);
                return Results.Json(data.FeaturesOf(userId));
            });

            // Common/Misc/GeoIp/GeoIpApiGatewayOperation.cs: {"countryCode", "latitude", "longitude"}.
            endpoints.MapGet("/geoips", () => Results.Text(data.ToJson(data.GeoIp), "application/json"));
        }

        private static async Task<int?> ReadUserIdAsync(HttpRequest request)
        {
            try
            {
                using (JsonDocument body = await JsonDocument.ParseAsync(request.Body))
                {
                    if (body.RootElement.ValueKind == JsonValueKind.Object
                        && body.RootElement.TryGetProperty("userId", out JsonElement userId)
                        && userId.TryGetInt32(out int id))
                    {
                        return id;
                    }
                }
            }
            catch (JsonException)
            {
                // An empty or broken body counts as no user.
            }
            return null;
        }
    }
}
