/*
 * Holds the MapBox settings as one fixed JSON string: an access token, both cache sizes 0, a
 * default timeout of 30 and cache auto-refresh off.
 */
namespace Sydenor.Backend.Settings
{
    public static class MapBoxConfiguration
    {
        public static readonly string Config = "{\"AccessToken\":\"<MAPBOX_ACCESS_TOKEN>\",\"MemoryCacheSize\":0,\"FileCacheSize\":0,\"DefaultTimeout\":30,\"AutoRefreshCache\":false}";
    }
}
