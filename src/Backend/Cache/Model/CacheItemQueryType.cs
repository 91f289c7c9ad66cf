namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Get may return a cached value. ForceRefreshedGet asks for a refresh from the source.
    /// </summary>
    internal enum CacheItemQueryType
    {
        Get,
        ForceRefreshedGet
    }
}
