/*
 * Serves users' avatar data through five caches, each built in the constructor with a provider
 * that loads items through the shared HttpRequestManager. Reads go straight to a cache, keyed by a
 * Firebase UID, a fixed string or a category id. The current user's UID is read from the token
 * provider on each call. Writes first send an API operation on the ServiceRequests queue, then
 * force-refresh or update the current user's setup entry. All five caches share the one-hour
 * lifetime, and their validity time drops to one minute when AppConfig.AlwaysRefreshFromApi is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar
{
    public class AvatarInfoManager : IAvatarInfoManager
    {
        /// <summary>
        /// Holds the setups of any user, looked up by Firebase UID. It is built without a user id
        /// and cleaned up on start, unlike currentUserAvatarSetupCache.
        /// </summary>
        private readonly ISydenorCache<UserAvatarSetup> otherUserAvatarSetupCache;
        /// <summary>
        /// Uses the same cache name as the other-user cache but is bound to userId and not cleaned
        /// up on start. Every write method below updates this cache, never the other-user one.
        /// </summary>
        private readonly ISydenorCache<UserAvatarSetup> currentUserAvatarSetupCache;
        private readonly ISydenorCache<UserAvatarPresetData[]> userAvatarPresetsCache;
        private readonly ISydenorCache<AvatarCategory[]> avatarCategoriesCache;
        private readonly ISydenorCache<AvatarCategoryPart[]> avatarCategoryPartsCache;
        private readonly IOAuthTokenProvider oAuthTokenProvider;
        private readonly HttpRequestManager requestManager;

        private const string AvatarUserSetupCacheName = "avatar_setup_cache";
        
        private static readonly TimeSpan AvatarUserSetupLifeTime = TimeSpan.FromHours(1);
        /// <summary>
        /// Items count as valid for one hour, or for one minute when AppConfig.AlwaysRefreshFromApi
        /// is set. The one-hour lifetime above is the same in both cases.
        /// </summary>
        private static readonly TimeSpan AvatarUserSetupValidityTime = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(1);

        private const string UserAvatarPresetsCacheName = "user_presets_cache";
        
        private const string AllCategoryCacheName = "categories_cache";

        private const string UserCategoryPartsCacheName = "user_category_parts_cache";

        public AvatarInfoManager(HttpRequestManager requestManager, IOAuthTokenProvider oAuthTokenProvider,
            ICurrentDateTimeProvider currentDateTimeProvider,
            int userId)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
            this.oAuthTokenProvider =
                oAuthTokenProvider ?? throw new ArgumentNullException(nameof(oAuthTokenProvider));

            // The cache passes its setup to this lambda, which builds the provider that loads one
            // setup through requestManager.
            otherUserAvatarSetupCache = SydenorCacheBuilder<UserAvatarSetup>.GetBuilder(AvatarUserSetupCacheName, setup =>
                {
                    return new UserAvatarSetupCacheItemProvider(requestManager, currentDateTimeProvider, setup);
                })
                .WithoutUser()
                .WithDefaultLifeTime(AvatarUserSetupLifeTime)
                .WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
                .WithoutSizeLimitation()
                .WithCleanUpOnStart().Build();
            
            // Uses the same provider type as the cache above. Only the user binding and the
            // clean-up on start differ.
            currentUserAvatarSetupCache = SydenorCacheBuilder<UserAvatarSetup>.GetBuilder(AvatarUserSetupCacheName, setup =>
                {
                    return new UserAvatarSetupCacheItemProvider(requestManager, currentDateTimeProvider, setup);
                })
                .WithUserId(userId)
                .WithDefaultLifeTime(AvatarUserSetupLifeTime)
                .WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutCleanUpOnStart().Build();
            
            userAvatarPresetsCache = SydenorCacheBuilder<UserAvatarPresetData[]>.GetBuilder(UserAvatarPresetsCacheName, setup =>
                {
                    return new UserAvatarPresetsCacheItemProvider(requestManager, currentDateTimeProvider, setup);
                })
                .WithUserId(userId)
                .WithDefaultLifeTime(AvatarUserSetupLifeTime)
                .WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
                .WithoutSizeLimitation()
                .WithCleanUpOnStart().Build();
            
            // Categories and category parts are kept only in memory (WithoutPersisting). Their
            // providers derive from BaseAvatarWithoutPersistCacheItemProvider and fetch from the
            // API when resolving.
            avatarCategoriesCache = SydenorCacheBuilder<AvatarCategory[]>.GetBuilder(AllCategoryCacheName, setup =>
                {
                    return new AvatarCategoryCacheItemProvider(requestManager, currentDateTimeProvider, setup);
                })
                .WithoutSizeLimitation()
                .WithDefaultLifeTime(AvatarUserSetupLifeTime)
                .WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
                .WithoutPersisting()
                .Build();
            
            avatarCategoryPartsCache = SydenorCacheBuilder<AvatarCategoryPart[]>.GetBuilder(UserCategoryPartsCacheName, setup =>
                {
                    return new AvatarCategoryPartsCacheItemProvider(requestManager, currentDateTimeProvider, setup);
                })
                .WithoutSizeLimitation()
                .WithDefaultLifeTime(AvatarUserSetupLifeTime)
                .WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
                .WithoutPersisting().Build();
        }

        public async Task<UserAvatarSetup> GetUserAvatarSetupAsync(string firebaseUid, CancellationToken ct = default)
        {
            return await otherUserAvatarSetupCache.GetAsync(firebaseUid, ct);
        }

        public async Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync(CancellationToken ct = default)
        {
            // The key is read from the token provider on every call, so a different signed-in UID
            // selects a different entry.
            return await currentUserAvatarSetupCache.GetAsync(oAuthTokenProvider.FirebaseUid, ct);
        }

        /// <summary>
        /// Sends the preset choice to the API. On success the current user's setup is fetched
        /// through GetForceRefreshAsync, so the returned setup comes from the API and not from the
        /// cached copy.
        /// </summary>
        public async Task<UserAvatarSetup> SetUserAvatarPresetAsync(string presetId, string colorAsHex, CancellationToken ct = default)
        {
            var apiOperation = new SetUserPresetApiOperation(presetId, colorAsHex);

            var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);

            if (result)
            {
                return await currentUserAvatarSetupCache.GetForceRefreshAsync(oAuthTokenProvider.FirebaseUid, ct);
            }
            
            // A false result from the API surfaces as an ArgumentException rather than as a null
            // setup.
            throw new ArgumentException($"Preset with id: {presetId} can not be set, probably is not available for current user or not exists");
        }

        public async Task<IEnumerable<UserAvatarPresetData>> GetAllUserAvatarPresetsAsync(CancellationToken ct = default)
        {
            // Fixed key, so the whole preset list is stored as a single cache entry.
            const string key = "all_user_avatar_presets";
            return await userAvatarPresetsCache.GetAsync(key, ct);
        }

        public async Task<UserAvatarSetup> SetUserAvatarPartAsync(string partId, string colorHex, CancellationToken ct = default)
        {
            var apiOperation = new SetUserAvatarPartApiOperation(partId, colorHex, ct);

            // The send is started here but not awaited. The pending task goes to the cache's
            // UpdateAsync together with the token.
            var resultTask = apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);

            return await currentUserAvatarSetupCache.UpdateAsync(oAuthTokenProvider.FirebaseUid, resultTask, ct);
        }

        public async Task<UserAvatarSetup> UpdateUserAvatarPartAsync(string partId, string colorHex, CancellationToken ct = default)
        {
            var apiOperation = new UpdateUserAvatarPartApiOperation(partId, colorHex, ct);

            var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);

            if (result)
            {
                // Patches the cached setup in place instead of reloading it. Only the part whose
                // Id matches gets the new color: for example, partId "hair_1" with "#00FF00"
                // changes that part's Color alone. If no part matches, the setup is returned
                // unchanged.
                return await currentUserAvatarSetupCache.UpdateAsync(oAuthTokenProvider.FirebaseUid, setup =>
                {
                    var part = setup.Parts.FirstOrDefault(i => i.Id == partId);
                    if (part != null)
                    {
                        part.Color = colorHex;
                    }
                    return Task.FromResult(setup);
                } , ct);
            }
            
            throw new ArgumentException($"Update Part with id: {partId} is not possible");
        }

        public async Task<IEnumerable<AvatarCategory>> GetAllAvatarCategoryAsync(CancellationToken ct = default)
        {
            // Must equal AvatarCategoryCacheItemProvider.AllCategoriesItemId, because that
            // provider throws for every other key.
            const string key = "all_avatar_categories";
            return await avatarCategoriesCache.GetAsync(key, ct);
        }

        public async Task<IEnumerable<AvatarCategoryPart>> GetUserAvatarCategoryPartsAsync(string categoryId, CancellationToken ct = default)
        {
            // Each category id is its own entry, and the parts provider passes that id to the API
            // as the category.
            return await avatarCategoryPartsCache.GetAsync(categoryId, ct);
        }
    }
}
