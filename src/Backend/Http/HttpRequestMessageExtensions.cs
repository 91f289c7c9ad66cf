using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Sydenor.Backend.Http
{
    public static class HttpRequestMessageExtensions
    {
        private static readonly HttpRequestOptionsKey<TimeSpan?> TimeoutKey = new HttpRequestOptionsKey<TimeSpan?>("Sydenor.RequestTimeout");

        /// <summary>
        /// Timeout of this one request, enforced by the handler of the clients that
        /// IHttpClientFactory creates (a TimeoutException is thrown when it runs out).
        /// </summary>
        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            request.Options.Set(TimeoutKey, timeout);
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            return request.Options.TryGetValue(TimeoutKey, out var timeout) ? timeout : null;
        }

        /// <summary>
        /// Sends the token as "Authorization: Bearer ..."; an empty token removes the header.
        /// </summary>
        public static void SetJwtToken(this HttpRequestMessage request, string token)
        {
            request.Headers.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
