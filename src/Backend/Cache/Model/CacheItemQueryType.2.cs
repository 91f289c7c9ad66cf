namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// ForceRefreshedGet bypasses the cached copy.
    /// </summary>
    internal enum CacheItemQueryType
    {
        Get,
        ForceRefreshedGet
    }
}
