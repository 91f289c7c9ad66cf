/*
 * Internal resolver that runs cache queries and cache manipulations asynchronously, each with an
 * optional cancellation token, and exposes an item count.
 */
namespace Sydenor.Backend.Cache
{
    using System.Threading;
    using System.Threading.Tasks;
    using Model;

    internal interface ICacheItemSyncResolver<T>
    {
        Task<ISydenorCacheItem<T>> QueryAsync(CacheItemQuery query, CancellationToken ct = default);

        Task ManipulateCacheAsync(CacheManipulation manipulation, CancellationToken ct = default);

        int Count { get; }
    }
}
