using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Sydenor.Backend.Http
{
    public static class HttpUtils
    {
        /// <summary>
        /// Joins a base URL and a relative path, keeping the base's own path:
        /// ("https://host/v1", "/user/profile") gives https://host/v1/user/profile.
        /// </summary>
        public static Uri CreateEndpointUri(Uri endpointHost, string endpointPath)
        {
            if (endpointHost == null)
            {
                throw new ArgumentNullException(nameof(endpointHost));
            }

            if (string.IsNullOrEmpty(endpointPath))
            {
                return endpointHost;
            }

            var baseText = endpointHost.AbsoluteUri;
            if (!baseText.EndsWith("/"))
            {
                baseText += "/";
            }

            return new Uri(new Uri(baseText), endpointPath.TrimStart('/'));
        }

        /// <summary>
        /// Percent-encodes a query or form value; null gives an empty string.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        public static void AddRequestMessageHeaderAcceptJson(HttpRequestMessage request)
        {
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
    }
}
