using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// Operation waiting in a request queue.
    /// </summary>
    public interface IRequestOperation
    {
        CancellationToken CancellationToken { get; }

        bool IsCancelled { get; }

        string GetRequestId();
    }
}
