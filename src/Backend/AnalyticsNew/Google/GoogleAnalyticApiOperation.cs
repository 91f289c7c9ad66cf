/*
 * Wraps one POST of a serialised JSON event batch to a given analytics URL as an HTTP API
 * operation. The reply becomes a GoogleAnalyticResponse that holds the status code and the body
 * text. The retry policy and the cancellation token are passed straight to the base operation.
 */
namespace Sydenor.Backend.AnalyticsNew.Google {
    using System;
    using Backend.Http.RequestManager;
    using System.Net.Http;
    using Backend.AnalyticsNew.Model;
    using System.Threading;
    using System.Threading.Tasks;
    using Backend.Http;

    public class GoogleAnalyticApiOperation : BaseHttpApiOperation<GoogleAnalyticResponse> {
        public GoogleAnalyticApiOperation(string jsonContent, Uri gaUri, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default(CancellationToken)) : base (HttpMethod.Post, gaUri, HttpCompletionOption.ResponseContentRead, retryPolicy, cancellationToken) {
            SetJsonBody(jsonContent);
        }

        /// <summary>
        /// The body is read in full even when it is empty, so a 204 reply becomes a response with
        /// empty content. No status check happens here; non-success codes are only recorded.
        /// </summary>
        protected override async Task<GoogleAnalyticResponse> ParseResponseAsync(HttpResponseMessage response) {
            var statusCode = response.StatusCode;
            var content = await response.Content.ReadAsStringAsync();
            // DamnGA sends us 'HTTP 2.0/SC 204' - empty response, we have to use that
            return new GoogleAnalyticResponse(statusCode, content);
        }
    }
}
