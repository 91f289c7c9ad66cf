/*
 * Supplies the memory-only category cache with a single entry: the full category list, fetched by
 * GetAllCategoriesApiOperation through the shared base provider.
 */
using System;
using System.Threading;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarCategoryCacheItemProvider : BaseAvatarWithoutPersistCacheItemProvider<AvatarCategory[]>
    {
        public const string AllCategoriesItemId = "all_avatar_categories";
        
        public AvatarCategoryCacheItemProvider(HttpRequestManager httpRequestManager,
            ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(httpRequestManager,
            currentDateTimeProvider, setup)
        {
        }
        
        protected override BaseAuthApiGatewayOperation<AvatarCategory[]> CreateLoadingOperation(string id, CancellationToken ct)
        {
            // Only the fixed all-categories key is served. Any other id throws before a request is
            // made, so callers must use this exact key.
            if (id != AllCategoriesItemId)
            {
                throw new ArgumentNullException($"Id: {id} is not supported");
            }
            
            return new GetAllCategoriesApiOperation(ct);
        }
    }
}
