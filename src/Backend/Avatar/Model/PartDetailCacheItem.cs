/*
 * Cache item holding the parts array. One constructor builds a fresh item from settings. The other
 * takes an existing item plus a new value, which is how the parts provider's Refresh, Load and
 * Update create items.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Avatar.Model
{
    public class PartDetailCacheItem : BasicCacheItem<PartDetail[]>
    {
        public PartDetailCacheItem(SydenorCacheItemSettings itemSettings, PartDetail[] value) : base(itemSettings, value)
        {
        }

        public PartDetailCacheItem(ISydenorCacheItem oldItem, PartDetail[] value) : base(oldItem, value)
        {
        }
    }
}
