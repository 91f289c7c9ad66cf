/*
 * Internal cache item for the preset array. It is built either from fresh settings or from an
 * existing item plus a new value.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Avatar.Model
{
    internal class UserAvatarPresetsCacheItem : BasicCacheItem<UserAvatarPresetData[]>
    {
        public UserAvatarPresetsCacheItem(SydenorCacheItemSettings itemSettings, UserAvatarPresetData[] value) : base(itemSettings, value)
        {
        }

        public UserAvatarPresetsCacheItem(ISydenorCacheItem oldItem, UserAvatarPresetData[] value) : base(oldItem, value)
        {
        }
    }
}
