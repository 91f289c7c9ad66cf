/*
 * Base for avatar cache providers whose items live only in memory and come from the API. A
 * subclass maps a cache id to an API operation through CreateLoadingOperation. ResolveAsync and
 * Refresh both send that operation on the ServiceRequests queue and wrap the result in a
 * BasicCacheItem, using timestamps from the injected clock. Update swaps in a new value without
 * any request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public abstract class BaseAvatarWithoutPersistCacheItemProvider<T> : BaseCacheItemNotPersistedItemProvider<T>
    {
        /// <summary>
        /// Maps a cache id to the operation that loads it. A subclass may throw here for ids it
        /// does not serve.
        /// </summary>
        protected abstract BaseAuthApiGatewayOperation<T> CreateLoadingOperation(string id, CancellationToken ct);
        
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public BaseAvatarWithoutPersistCacheItemProvider(HttpRequestManager httpRequestManager, 
            ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup) : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }

        public override async Task<ISydenorCacheItem<T>> ResolveAsync(string id, CancellationToken ct)
        {
            
            // Null or empty ids are rejected before CreateLoadingOperation is called.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException($"Id: {id} is not supported");
            }
            
            var apiOperation = CreateLoadingOperation(id, ct);

            var value = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            var actualNow = (DateTimeOffset) currentDateTimeProvider.GetNow();

            var setting = new SydenorCacheItemSettings
            {
                Id = id,
                CreatedAt = actualNow,
                LastUpdated = actualNow,
                LastUsed = actualNow,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiOperation.ResponseMetadata?.ContentSize ?? 0,
                ETag = apiOperation.ResponseMetadata?.ETag
            };
            
            return new BasicCacheItem<T>(setting, value);
        }

        public override async Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct)
        {
            // The id is taken from an item that is already cached. No empty-id check is made here.
            var apiOperation = CreateLoadingOperation(item.Id, ct);

            var value = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var actualNow = (DateTimeOffset) currentDateTimeProvider.GetNow();
            var meta = apiOperation.ResponseMetadata;

            return new BasicCacheItem<T>(item, value)
            {
                LastUpdated = actualNow,
                ETag = meta?.ETag ?? item.ETag,
                LastUsed = actualNow,
                Size = meta?.ContentSize ?? item.Size
            };
        }

        /// <summary>
        /// Replaces the value without contacting the API. Only LastUpdated and LastUsed are set to
        /// now.
        /// </summary>
        public override ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem)
        {
            var actualNow = (DateTimeOffset) currentDateTimeProvider.GetNow();
            
            var newItem = new BasicCacheItem<T>(oldCacheItem, newValue)
            {
                LastUpdated = actualNow,
                LastUsed = actualNow,
            };
            
            return newItem;
        }
    }
}
