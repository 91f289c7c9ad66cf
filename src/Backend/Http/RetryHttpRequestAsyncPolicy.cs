using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Sends a request again when it fails in a passing way: a network error, a timeout, or a
    /// transient HTTP status (408, 429, 500, 502, 503, 504 and the custom ones of the builder).
    /// The retry count is the number of tries after the first one. Cancellation is never retried.
    /// </summary>
    public class RetryHttpRequestAsyncPolicy : IRetryHttpRequestAsyncPolicy
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(RetryHttpRequestAsyncPolicy));

        private static readonly HttpStatusCode[] DefaultTransientStatuses =
        {
            HttpStatusCode.RequestTimeout,
            HttpStatusCode.TooManyRequests,
            HttpStatusCode.InternalServerError,
            HttpStatusCode.BadGateway,
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout
        };

        private readonly int retryCount;
        private readonly Func<int, TimeSpan> delayGenerator;
        private readonly HashSet<HttpStatusCode> transientStatuses;

        private RetryHttpRequestAsyncPolicy(int retryCount, Func<int, TimeSpan> delayGenerator, IEnumerable<HttpStatusCode> customTransientStatuses)
        {
            this.retryCount = retryCount;
            this.delayGenerator = delayGenerator;
            transientStatuses = new HashSet<HttpStatusCode>(DefaultTransientStatuses);
            transientStatuses.UnionWith(customTransientStatuses);
        }

        public bool IsNeed => retryCount > 0;

        public async Task<HttpResponseMessage> SendRequest(Func<CancellationToken, Task<HttpResponseMessage>> requestHandler, CancellationToken token = default)
        {
            // The attempt counter is local, so one policy can serve requests running at once.
            for (var attempt = 0; ; attempt++)
            {
                if (attempt > 0)
                {
                    var delay = delayGenerator(attempt);
                    if (delay > TimeSpan.Zero)
                    {
                        await Task.Delay(delay, token).ConfigureAwait(false);
                    }
                }

                token.ThrowIfCancellationRequested();

                var isLast = attempt >= retryCount;
                HttpResponseMessage response;
                try
                {
                    response = await requestHandler(token).ConfigureAwait(false);
                }
                catch (Exception e) when (!isLast && (e is HttpRequestException || e is TimeoutException))
                {
                    log.Info($"Request failed ({e.GetType().Name}: {e.Message}), retry {attempt + 1} of {retryCount}.");
                    continue;
                }

                if (isLast || response == null || !transientStatuses.Contains(response.StatusCode))
                {
                    return response;
                }

                log.Info($"Request answered with transient status {(int) response.StatusCode}, retry {attempt + 1} of {retryCount}.");
                response.Dispose();
            }
        }

        public class Builder
        {
            private readonly List<HttpStatusCode> customTransientStatuses = new List<HttpStatusCode>();
            private int retryCount;
            private Func<int, TimeSpan> delayGenerator = attempt => TimeSpan.Zero;

            /// <summary>
            /// Every retry waits the same delaySeconds.
            /// </summary>
            public Builder WithConstDelay(int retryCount, int delaySeconds)
            {
                return WithDelay(retryCount, attempt => TimeSpan.FromSeconds(delaySeconds));
            }

            /// <summary>
            /// Retry n waits n * intervalSeconds.
            /// </summary>
            public Builder WithLinearDelay(int retryCount, int intervalSeconds)
            {
                return WithDelay(retryCount, attempt => TimeSpan.FromSeconds((double) attempt * intervalSeconds));
            }

            /// <summary>
            /// Retry n waits baseDelaySeconds * 2^(n-1): 2, 4, 8 s for a base of 2.
            /// </summary>
            public Builder WithExponentialDelay(int retryCount, int baseDelaySeconds)
            {
                return WithDelay(retryCount, attempt => TimeSpan.FromSeconds(baseDelaySeconds * Math.Pow(2, attempt - 1)));
            }

            /// <summary>
            /// Also retries on this status, e.g. NotFound for a resource the server is still
            /// creating.
            /// </summary>
            public Builder WithCustomTransientHttpStatus(HttpStatusCode statusCode)
            {
                customTransientStatuses.Add(statusCode);
                return this;
            }

            public IRetryHttpRequestAsyncPolicy Build()
            {
                return new RetryHttpRequestAsyncPolicy(retryCount, delayGenerator, customTransientStatuses);
            }

            private Builder WithDelay(int count, Func<int, TimeSpan> generator)
            {
                if (count < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(count), count, "Retry count must not be negative.");
                }

                retryCount = count;
                delayGenerator = generator;
                return this;
            }
        }
    }
}
