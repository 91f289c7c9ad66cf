/*
 * Keeps cache item metadata: Init takes a source and returns the item list synchronously, while
 * adding, deleting and lookup by id are asynchronous.
 */
namespace Sydenor.Backend.Cache
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Model;
    public interface ISydenorCacheMetaDataProvider
    {
        List<ISydenorCacheItem> Init(string source);

        Task AddOrUpdate(ISydenorCacheItem item);

        Task Delete(ISydenorCacheItem item);

        Task DeleteAll(IEnumerable<ISydenorCacheItem> items);

        Task<ISydenorCacheItem> TryGetItemAsync(string id);
    }
}
