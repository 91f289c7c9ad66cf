/*
 * Produces typed cache items: resolving by id, refreshing an item, loading one from untyped
 * metadata, deleting, and building a replacement from a new value and the old item.
 */
namespace Sydenor.Backend.Cache
{
    using System.Threading;
    using System.Threading.Tasks;
    using Model;
    public interface ISydenorCacheItemProvider<T>
    {
        Task<ISydenorCacheItem<T>> ResolveAsync(string id, CancellationToken ct);

        Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct);

        ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef);

        void Delete(ISydenorCacheItem item);


        ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem);
    }
}
