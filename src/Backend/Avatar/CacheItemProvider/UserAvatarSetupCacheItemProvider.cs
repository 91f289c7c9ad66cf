/*
 * Caches avatar setups keyed by user uid, one entry per id, and stores them through the base
 * class's ItemDao. It follows the same resolve, refresh, load and update flow as the preset
 * provider, but without validating the id. Any id is put into the request path, and a null reply
 * is persisted as an empty UserAvatarSetup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class UserAvatarSetupCacheItemProvider : BaseFileStorageCacheItemProvider<UserAvatarSetup>
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public UserAvatarSetupCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }

        public override async Task<ISydenorCacheItem<UserAvatarSetup>> ResolveAsync(string id, CancellationToken ct)
        {
            // No check on id here: a null or empty uid goes straight into the request path.
            var apiOperation = new GetUserAvatarSetupApiOperation(id, ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var ts = currentDateTimeProvider.GetNow();

            // Storage gets an empty setup when the reply is null, while the returned item wraps
            // the raw, possibly null, result.
            ItemDao.SaveOrUpdate(id, result ?? new UserAvatarSetup());

            var itemDef = new SydenorCacheItemSettings()
            {
                Id = id,
                CreatedAt = ts,
                LastUpdated = ts,
                LastUsed = ts,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiOperation.ResponseMetadata?.ContentSize ?? 0,
                ETag = apiOperation.ResponseMetadata?.ETag
            };
            
            return new UserAvatarSetupCacheItem(itemDef, result);
        }

        public override async Task<ISydenorCacheItem<UserAvatarSetup>> Refresh(ISydenorCacheItem<UserAvatarSetup> item, CancellationToken ct)
        {
            // The cached item's id doubles as the uid, so a refresh needs nothing beyond the entry
            // itself.
            var apiOperation = new GetUserAvatarSetupApiOperation(item.Id, ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var ts = currentDateTimeProvider.GetNow();

            var apiResponse = apiOperation.ResponseMetadata;
            
            // Storage is rewritten only when IsNewer accepts the response, but the returned item
            // carries the fetched result either way.
            if (IsNewer(apiResponse, item))
            {
                ItemDao.SaveOrUpdate(item.Id, result ?? new UserAvatarSetup());
            }

            // A null ResponseMetadata keeps the cached ETag and Size; both timestamps move to now.
            return new UserAvatarSetupCacheItem(item, result)
            {
                LastUpdated = ts,
                ETag = apiResponse?.ETag ?? item.ETag,
                LastUsed = ts,
                Size = apiResponse?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<UserAvatarSetup> Load(ISydenorCacheItem itemDef)
        {
            // Unlike the preset provider, any non-empty id is accepted as long as storage holds
            // it.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !ItemDao.Exists(itemDef.Id)) 
                return null;
            
            return new UserAvatarSetupCacheItem(itemDef, ItemDao.Get(itemDef.Id));
        }

        public override ISydenorCacheItem<UserAvatarSetup> Update(UserAvatarSetup newValue, ISydenorCacheItem oldCacheItem)
        {
            var ts = currentDateTimeProvider.GetNow();
            // Writes newValue as given and keeps the rest of the old definition for the new item.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new UserAvatarSetupCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = ts,
                LastUsed = ts
            };
        }
    }
}
