namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Get may return a cached value. ForceRefreshedGet asks for a refresh from the source.
    /// ForceRefreshedGet bypasses the cached copy.
    /// </summary>
    internal enum CacheItemQueryType
    {
        Get,
        ForceRefreshedGet
    }
}
