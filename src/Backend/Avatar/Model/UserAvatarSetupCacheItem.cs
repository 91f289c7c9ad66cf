/*
 * Cache item for one user's avatar setup, created either from fresh settings or from an existing
 * item plus a new value.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarSetupCacheItem : BasicCacheItem<UserAvatarSetup>
    {
        public UserAvatarSetupCacheItem(SydenorCacheItemSettings itemSettings, UserAvatarSetup value) : base(itemSettings, value)
        {
        }

        public UserAvatarSetupCacheItem(ISydenorCacheItem oldItem, UserAvatarSetup value) : base(oldItem, value)
        {
        }
    }
}
