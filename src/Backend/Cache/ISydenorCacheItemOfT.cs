/*
 * Adds typed value access; T is declared out, so it is covariant.
 */
namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheItem<out T> : ISydenorCacheItem
    {
        T Get();
    }
}
