/*
 * Loads one category's parts into the memory-only cache, passing the cache key to
 * GetUserCategoryPartsApiOperation as the category id. Resolving, refreshing and timestamps come
 * from the base provider.
 */
using System.Threading;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarCategoryPartsCacheItemProvider : BaseAvatarWithoutPersistCacheItemProvider<AvatarCategoryPart[]>
    {
        public AvatarCategoryPartsCacheItemProvider(HttpRequestManager httpRequestManager,
            ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(httpRequestManager,
            currentDateTimeProvider, setup)
        {
        }
        
        protected override BaseAuthApiGatewayOperation<AvatarCategoryPart[]> CreateLoadingOperation(string id, CancellationToken ct)
        {
            // The only id check is the base class's null-or-empty test, so any non-empty key is
            // sent to the API as a category id.
            return new GetUserCategoryPartsApiOperation(id, ct);
        }
    }
}
