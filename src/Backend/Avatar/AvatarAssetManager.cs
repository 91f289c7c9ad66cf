/*
 * Fetches avatar model and texture assets by id through two string caches that the constructor
 * builds once. Each getter turns the id into a relative path under its own prefix, or keeps it
 * unchanged when it is already an absolute URI, and then asks its cache for that key. Both caches
 * get the same item provider, built from AppConfig.CdnUrl, the time provider and the cache setup.
 * Loading an asset on a miss is therefore left to that provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar
{
    [UsedImplicitly]
    public class AvatarAssetManager : IAvatarAssetManager
    {
        private const string ModelDownloadPathTemplate = "model/{0}";
        private const string TextureDownloadPathTemplate = "texture/{0}";
        private const string ModelCacheName = "avatar_model";
        private const string TextureCacheName = "avatar_model";
        private static readonly TimeSpan AssetItemLifeTime = TimeSpan.FromDays(1);

        /// <summary>
        /// With AppConfig.AlwaysRefreshFromApi set, items count as valid for one minute instead of
        /// two days. The lifetime passed to both builders stays at one day in either case.
        /// </summary>
        private static readonly TimeSpan AssetItemValidityTime = AppConfig.AlwaysRefreshFromApi
            ? TimeSpan.FromMinutes(1)
            : TimeSpan.FromDays(2);

        private readonly ISydenorCache<string> modelCache;
        private readonly ISydenorCache<string> textureCache;

        public AvatarAssetManager(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.modelCache = SydenorCacheBuilder<string>.GetBuilder(ModelCacheName,
                    setup => new BasicAvatarAssetCacheItemProvider(AppConfig.CdnUrl, currentDateTimeProvider, setup))
                .WithoutUser()
                .WithDefaultLifeTime(AssetItemLifeTime)
                .WithDefaultItemTimeValidity(AssetItemValidityTime)
                .WithTotalSize(AppConfig.AvatarAssetsTotalSize)
                .WithCleanUpOnStart()
                .Build();
            this.textureCache = SydenorCacheBuilder<string>.GetBuilder(ModelCacheName,
                    setup => new BasicAvatarAssetCacheItemProvider(AppConfig.CdnUrl, currentDateTimeProvider, setup))
                .WithoutUser()
                .WithDefaultLifeTime(AssetItemLifeTime)
                .WithDefaultItemTimeValidity(AssetItemValidityTime)
                .WithTotalSize(AppConfig.AvatarAssetsTotalSize)
                .WithCleanUpOnStart()
                .Build();
        }

        /// <summary>
        /// Builds the cache key for an id. A null or empty id raises ArgumentNullException, and an
        /// absolute URI is returned unchanged. Any other id is formatted into the template, so
        /// "abc" with the model template becomes "model/abc".
        /// </summary>
        private static string ConvertIdToUriPath(string id, string template)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (Uri.TryCreate(id, UriKind.Absolute, out _))
            {
                return id;
            }

            return string.Format(template, id);
        }

        public async Task<string> GetModelAsync(string id, CancellationToken ct = default)
        {
            var uriPath = ConvertIdToUriPath(id, ModelDownloadPathTemplate);
            return await this.modelCache.GetAsync(uriPath, ct).ConfigureAwait(false);
        }

        public async Task<string> GetTextureAsync(string id, CancellationToken ct = default)
        {
            var uriPath = ConvertIdToUriPath(id, TextureDownloadPathTemplate);
            return await this.textureCache.GetAsync(uriPath, ct).ConfigureAwait(false);
        }
    }
}
