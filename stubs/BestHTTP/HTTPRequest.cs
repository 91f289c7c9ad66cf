// Stand-in for BestHTTP's HTTPRequest: only the URI and headers that an authentication provider prepares.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public class HTTPRequest
    {
        private readonly Dictionary<string, List<string>> headers =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public HTTPRequest(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; set; }

        /// <summary>
        /// The URI the request goes to now; this stand-in follows no redirects, so it is Uri.
        /// </summary>
        public Uri CurrentUri => Uri;

        /// <summary>
        /// Replaces every value of the header with this one.
        /// </summary>
        public void SetHeader(string name, string value)
        {
            headers[name] = new List<string> { value };
        }

        public string GetFirstHeaderValue(string name)
        {
            return headers.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : null;
        }
    }
}
