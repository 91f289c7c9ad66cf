/*
 * Cache job kinds, matching the resolver's QueryAsync and ManipulateCacheAsync.
 */
namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheJobType
    {
        Query,
        Manipulation
    }
}
