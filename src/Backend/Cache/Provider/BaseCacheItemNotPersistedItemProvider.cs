/*
 * Base for providers whose items live only in memory: Load returns null, so nothing is restored
 * from storage, and Delete does nothing because nothing was stored.
 */
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseCacheItemNotPersistedItemProvider<T> : BaseCacheItemProvider<T>
    {
        public override ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef) => null;

        public override void Delete(ISydenorCacheItem item)
        {
        }

        protected BaseCacheItemNotPersistedItemProvider(SydenorCacheSetup setup) : base(setup)
        {
        }
    }
}
