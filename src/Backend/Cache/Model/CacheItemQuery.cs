/*
 * Describes a cache lookup by id and wraps it in a queued job. The job's completion source hands
 * back the task that will produce the item.
 */
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Sydenor.Backend.Cache.Model
{
    internal class CacheItemQuery
    {
        public CacheItemQuery([NotNull] string id, CacheItemQueryType type)
        {
            this.Id = id;
            this.Type = type;
        }

        [NotNull]
        public string Id { get; }

        public CacheItemQueryType Type { get; }

        public static CacheItemQuery GetQuery(string id)
        {
            return new CacheItemQuery(id, CacheItemQueryType.Get);
        }

        public static CacheItemQuery ForceRefreshedGetQuery(string id)
        {
            return new CacheItemQuery(id, CacheItemQueryType.ForceRefreshedGet);
        }

        public override string ToString()
        {
            return $"{nameof(Id)}: {Id}, {nameof(Type)}: {Type}";
        }
    }

    internal class CacheItemQueryResolve<T> : BaseCacheResolve
    {
        /// <summary>
        /// The completion source's result is itself a task. Awaiting CommonCompletionTask or
        /// CompletionSource.Task yields an inner task, which must be awaited again to get the item.
        /// A completed outer task therefore does not mean the item is ready.
        /// </summary>
        public CacheItemQueryResolve(CacheItemQuery query, TaskCompletionSource<Task<ISydenorCacheItem<T>>> completionSource,
            CancellationToken ct) : base(CacheJobType.Query, ct)
        {
            this.Query = query;
            this.CompletionSource = completionSource;
        }

        /// <summary>
        /// Overload that creates a fresh completion source for the job.
        /// </summary>
        public CacheItemQueryResolve(CacheItemQuery query, CancellationToken ct) : this(query,
            new TaskCompletionSource<Task<ISydenorCacheItem<T>>>(),
            ct)
        {
        }

        public CacheItemQuery Query { get; }

        public TaskCompletionSource<Task<ISydenorCacheItem<T>>> CompletionSource { get; }
        public override Task CommonCompletionTask => CompletionSource?.Task;
    }
}
