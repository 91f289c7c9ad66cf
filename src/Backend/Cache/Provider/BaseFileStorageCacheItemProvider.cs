/*
 * Base for providers that keep item values in storage through a CachedItemDao keyed by the setup's
 * Name and UserId, so each cache name and user get their own key space. Delete removes the stored
 * value by item id.
 */
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseFileStorageCacheItemProvider<T> : BaseCacheItemProvider<T>
    {
        protected ICachedItemDao<T> ItemDao { get; }

        public override void Delete(ISydenorCacheItem item)
        {
            ItemDao.Delete(item.Id);
        }

        protected BaseFileStorageCacheItemProvider(SydenorCacheSetup setup) : base(setup)
        {
            ItemDao = new CachedItemDao<T>(setup.Name, setup.UserId);
        }
    }
}
