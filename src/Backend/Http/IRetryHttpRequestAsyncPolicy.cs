using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    public interface IRetryHttpRequestAsyncPolicy
    {
        /// <summary>
        /// False when the policy allows no retry, so the request can be sent directly.
        /// </summary>
        bool IsNeed { get; }

        /// <summary>
        /// Calls the handler again while the result is transient and retries are left; the last
        /// response is returned (or the last exception thrown) when they run out.
        /// </summary>
        Task<HttpResponseMessage> SendRequest(Func<CancellationToken, Task<HttpResponseMessage>> requestHandler, CancellationToken token = default);
    }
}
