/*
 * Keeps the full list of avatar part details as one cache entry. AvatarPartsCacheItemProvider
 * loads it from a file under AppConfig.ApiGatewayUrl. The cache is not tied to a user and is not
 * cleaned up on start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar
{
    public class AvatarPartsManager : IAvatarPartsManager
    {
        private readonly ISydenorCache<PartDetail[]> partsCache;
        private const string PartsCacheName = "avatar_parts";

        private static readonly TimeSpan AssetPartsLifeTime = TimeSpan.FromDays(1);
        /// <summary>
        /// Validity is two days, or one minute with AlwaysRefreshFromApi. The lifetime above is one
        /// day in both cases.
        /// </summary>
        private static readonly TimeSpan AssetPartsItemValidityTime = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromDays(2);

        public AvatarPartsManager(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            partsCache = SydenorCacheBuilder<PartDetail[]>.GetBuilder(PartsCacheName, setup =>
                {
                    return new AvatarPartsCacheItemProvider(AppConfig.ApiGatewayUrl, currentDateTimeProvider, setup);
                })
                .WithoutUser()
                .WithDefaultLifeTime(AssetPartsLifeTime)
                .WithDefaultItemTimeValidity(AssetPartsItemValidityTime)
                .WithoutSizeLimitation()
                .WithoutCleanUpOnStart()
                .Build();
        }

        /// <summary>
        /// The only id AvatarPartsCacheItemProvider accepts. Any other key makes its ResolveAsync
        /// and Refresh throw ArgumentException.
        /// </summary>
        public const string AllPartsItemId = "all_parts_id";

        public Task<PartDetail[]> GetAllAvailablePartsAsync(CancellationToken ct = default)
        {
            // Returns the cache's task directly instead of awaiting it.
            return partsCache.GetAsync(AllPartsItemId, ct);
        }
    }
}
