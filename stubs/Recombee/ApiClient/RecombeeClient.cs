// Stand-in for the Recombee recommendation client: sends its requests to the servers' stand-in over HTTP, which recommends from its own routes.
// Requests, JSON bodies (Content-Type application/json; parameters the caller left unset are left out; requests are not signed):
//   POST {ServiceUrl}/{databaseId}/recomms/items/{itemId}/items/
//        {"targetUserId": string, "count": int, "scenario": string, "returnProperties": bool, "rotationTime": number (s)}
//        items like itemId ("route-<id>"), for the user targetUserId;
//   POST {ServiceUrl}/{databaseId}/recomms/next/items/{recommId}
//        {"count": int}: the next items of an earlier recommendation.
// Answer 200: {"recommId": string, "recomms": [{"id": "route-<id>", "values": {"sydenorId": int, "name": string, "entityType": "route", ...}}]};
// "values" only when returnProperties is true. Any other status, and a null ServiceUrl, fail with HttpRequestException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Recombee.ApiClient.ApiRequests;
using Recombee.ApiClient.Bindings;
using Recombee.ApiClient.Util;

namespace Recombee.ApiClient
{
    public class RecombeeClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly string databaseId;

        public RecombeeClient(string databaseId, string secretToken, Region? region = null)
        {
            this.databaseId = databaseId;
            SecretToken = secretToken;
            Region = region;
        }

        /// <summary>
        /// Base URL of the service that answers in place of the recommendation service; the Player
        /// and the tests set it. Null makes every request fail as with an unreachable service.
        /// </summary>
        public static string ServiceUrl { get; set; }

        public string SecretToken { get; }

        public Region? Region { get; }

        public Task<RecommendationResponse> SendAsync(RecommendItemsToItem request)
        {
            return SendRecommendationAsync(request);
        }

        public Task<RecommendationResponse> SendAsync(RecommendNextItems request)
        {
            return SendRecommendationAsync(request);
        }

        private async Task<RecommendationResponse> SendRecommendationAsync(Request request)
        {
            var serviceUrl = ServiceUrl;
            if (string.IsNullOrEmpty(serviceUrl))
            {
                throw new HttpRequestException("Recommendation service is not reachable.");
            }

            var url = serviceUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(databaseId ?? string.Empty) + request.Path();
            var body = JsonConvert.SerializeObject(request.BodyParameters());
            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (var response = await Http.PostAsync(url, content).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"Recommendation request failed: {(int) response.StatusCode} {text}");
                }

                var json = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                var recomms = (json["recomms"] as JArray ?? new JArray())
                    .OfType<JObject>()
                    .Select(r => new Recommendation((string) r["id"], (Plain(r["values"]) as Dictionary<string, object>)))
                    .ToArray();
                return new RecommendationResponse((string) json["recommId"], recomms);
            }
        }

        private static object Plain(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    return ((JObject) token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array:
                    return token.Select(Plain).ToList();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                default:
                    return token.ToString();
            }
        }
    }
}
