using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Applies the per-request timeout set by SetTimeout (or DefaultTimeout) to sending the
    /// request and receiving the response headers. A timeout is reported as TimeoutException,
    /// so that callers can tell it from their own cancellation.
    /// </summary>
    internal class TimeoutHandler : DelegatingHandler
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(100);

        public TimeoutHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var timeout = request.GetTimeout() ?? DefaultTimeout;
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(timeout);
                try
                {
                    return await base.SendAsync(request, cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException($"Request {request.Method} {request.RequestUri} timed out after {timeout.TotalSeconds} s.");
                }
            }
        }
    }
}
