/*
 * Caches the user's avatar preset list under one fixed id. It fetches the list through
 * GetUserAvatarPresetsApiOperation on the ServiceRequests queue and persists it through the base
 * class's ItemDao. ResolveAsync creates the entry with fresh timestamps and default lifetimes.
 * Refresh fetches again and rewrites storage only when IsNewer accepts the response, Load rebuilds
 * an entry from storage, and Update stores a caller-supplied value. Response metadata supplies
 * Size and ETag, falling back to 0 or to the previous values when absent.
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
    public class UserAvatarPresetsCacheItemProvider : BaseFileStorageCacheItemProvider<UserAvatarPresetData[]>
    {
        /// <summary>
        /// This is the only id the provider accepts: ResolveAsync throws and Load returns null for
        /// any other.
        /// </summary>
        internal const string AllUserAvatarPresetId = "all_user_avatar_presets";
        
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public UserAvatarPresetsCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.httpRequestManager = httpRequestManager;
        }

        public override async Task<ISydenorCacheItem<UserAvatarPresetData[]>> ResolveAsync(string id, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(id) || id != AllUserAvatarPresetId)
                throw new ArgumentException($"Id: {id} is not supported");

            var apiOperation = new GetUserAvatarPresetsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var ts = currentDateTimeProvider.GetNow();

            // A null result is stored as an empty array, yet the returned item still wraps the raw
            // result, which may be null.
            ItemDao.SaveOrUpdate(id, result ?? Array.Empty<UserAvatarPresetData>());

            // All three timestamps share one clock reading, taken after the response arrived.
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
            
            return new UserAvatarPresetsCacheItem(itemDef, result);
        }

        public override async Task<ISydenorCacheItem<UserAvatarPresetData[]>> Refresh(ISydenorCacheItem<UserAvatarPresetData[]> item, CancellationToken ct)
        {
            var apiOperation = new GetUserAvatarPresetsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var ts = currentDateTimeProvider.GetNow();

            var apiResponse = apiOperation.ResponseMetadata;

            // The fetched result is returned either way; only the stored copy waits on IsNewer.
            if (IsNewer(apiResponse, item))
            {
                ItemDao.SaveOrUpdate(item.Id, result ?? Array.Empty<UserAvatarPresetData>());
            }

            // Copies the old item's definition, moves the timestamps to now, and keeps the
            // previous ETag and Size when the response carries no metadata.
            return new UserAvatarPresetsCacheItem(item, result)
            {
                LastUpdated = ts,
                ETag = apiResponse?.ETag ?? item.ETag,
                LastUsed = ts,
                Size = apiResponse?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<UserAvatarPresetData[]> Load(ISydenorCacheItem itemDef)
        {
            // A null item, a foreign id or nothing in storage all yield null instead of throwing.
            if (string.IsNullOrEmpty(itemDef?.Id) || itemDef.Id != AllUserAvatarPresetId || !ItemDao.Exists(itemDef.Id))
                return null;

            return new UserAvatarPresetsCacheItem(itemDef, ItemDao.Get(itemDef.Id));
        }

        public override ISydenorCacheItem<UserAvatarPresetData[]> Update(UserAvatarPresetData[] newValue, ISydenorCacheItem oldCacheItem)
        {
            var ts = currentDateTimeProvider.GetNow();
            // oldCacheItem must be non-null; its id is reused, and the rest of its definition
            // passes to the new item's constructor.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new UserAvatarPresetsCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = ts,
                LastUsed = ts
            };
        }
    }
}
