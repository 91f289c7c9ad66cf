/*
 * String-valued cache item that adds nothing to BasicCacheItem; both constructors pass straight
 * through to the base.
 */
namespace Sydenor.Backend.Cache.Model
{
    public class BasicStringCacheItem : BasicCacheItem<string>
    {
        public BasicStringCacheItem(SydenorCacheItemSettings itemSettings, string value) : base(itemSettings, value)
        {
        }

        public BasicStringCacheItem(ISydenorCacheItem oldItem, string value) : base(oldItem, value)
        {
        }
    }
}
