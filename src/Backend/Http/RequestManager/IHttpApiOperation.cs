using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// API call that builds a fresh request operation for every attempt.
    /// </summary>
    public interface IHttpApiOperation
    {
        IRetryHttpRequestAsyncPolicy RetryPolicy { get; }

        void SetCancellationToken(CancellationToken ct);

        IHttpRequestOperation CreateOperation();

        string GetRequestId();
    }
}
