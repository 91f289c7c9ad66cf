/*
 * Base for queued cache jobs: it records the job kind and the caller's cancellation token.
 * CommonCompletionTask lets mixed jobs be awaited without knowing their result type.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache.Model
{
    internal abstract class BaseCacheResolve
    {
        public CacheJobType Type { get; }

        public CancellationToken CancellationToken { get; }

        public abstract Task CommonCompletionTask { get; }

        public BaseCacheResolve(CacheJobType type, CancellationToken cancellationToken)
        {
            this.Type = type;
            this.CancellationToken = cancellationToken;
        }
    }
}
