/*
 * Abstract base for item providers that holds the required cache setup and a shared freshness
 * check for subclasses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseCacheItemProvider<T> : ISydenorCacheItemProvider<T>
    {
        public abstract Task<ISydenorCacheItem<T>> ResolveAsync(string id, CancellationToken ct);
        public abstract Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct);
        
        public abstract ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef);
        
        public abstract void Delete(ISydenorCacheItem item);
        
        public abstract ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem);
        
        protected SydenorCacheSetup CacheSetup { get; }

        protected BaseCacheItemProvider(SydenorCacheSetup setup)
        {
            // Fails at construction when setup is null, so subclasses can read CacheSetup in their
            // own constructors.
            CacheSetup = setup ?? throw new ArgumentNullException(nameof(setup));
        }

        /// <summary>
        /// Counts the response as newer when there is no metadata, when either ETag is empty, or
        /// when the ETags differ. Only with matching non-empty ETags does LastModified decide, and
        /// it counts as newer only if it is present and later than LastUpdated. Example: equal
        /// ETags and no LastModified give false.
        /// </summary>
        protected static bool IsNewer(ApiOperationResponseMetadata responseMetadata, ISydenorCacheItem item)
        {
            return responseMetadata == null || string.IsNullOrEmpty(responseMetadata.ETag) || string.IsNullOrEmpty(item.ETag) || responseMetadata.ETag != item.ETag
                   || responseMetadata.LastModified.HasValue && responseMetadata.LastModified.Value > item.LastUpdated;
        }
    }
}
