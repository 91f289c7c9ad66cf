/*
 * Holds the HTTP status code and raw body text of one analytics post. Content stays null when the
 * caller does not supply it.
 */
namespace Sydenor.Backend.AnalyticsNew.Google {
    using System.Net;

    public class GoogleAnalyticResponse {
        public HttpStatusCode StatusCode { get; }
        public string Content { get; }

        public GoogleAnalyticResponse(HttpStatusCode statusCode, string content = null) {
            StatusCode = statusCode;
            Content = content;
        }
    }
}
