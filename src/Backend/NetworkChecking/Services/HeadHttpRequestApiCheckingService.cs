/*
 * Probes a service with a single HEAD request and maps the outcome to success, timeout or failure;
 * the status code is never examined, so a server error still counts as an answer.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking.Services
{
    /// <summary>
    /// A service answers when a HEAD request to it gets any HTTP response within the timeout.
    /// </summary>
    [UsedImplicitly]
    public class HeadHttpRequestApiCheckingService : IApiCheckingService
    {
        private readonly HttpClient httpClient;

        public HeadHttpRequestApiCheckingService(IHttpClientFactory httpClientFactory)
        {
            httpClient = httpClientFactory.CreateWithUA();
        }

        public async Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default)
        {
            // The linked source lets the per-attempt timeout cancel the request while the caller's
            // token can still cancel it too.
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(token))
            using (var request = new HttpRequestMessage(HttpMethod.Head, serviceUri))
            {
                timeoutSource.CancelAfter(timeout);
                try
                {
                    // The response is disposed at once; only its arrival matters.
                    using (await httpClient.SendAsync(request, timeoutSource.Token).ConfigureAwait(false))
                    {
                        return new CheckAttemptResult(CheckAttemptResultType.Success);
                    }
                }
                catch (OperationCanceledException e) when (!token.IsCancellationRequested)
                {
                    // The filter separates a timeout from caller cancellation: when the caller's
                    // token fired, the OperationCanceledException propagates instead of becoming a
                    // Timeout result.
                    return new CheckAttemptResult(CheckAttemptResultType.Timeout, e);
                }
                catch (HttpRequestException e)
                {
                    // Exceptions of other types are not caught and reach the caller.
                    return new CheckAttemptResult(CheckAttemptResultType.Fail, e);
                }
            }
        }
    }
}
