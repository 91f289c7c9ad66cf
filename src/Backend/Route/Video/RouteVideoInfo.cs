/*
 * Persisted metadata for one route's video: source URL, expected byte size, quality and sport
 * flags.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoInfo
    {
        public int RouteId;
        public string Name;
        public long Size;
        public int Quality;
        public bool OpticalFlow;
        public string Url;
        public SportFlags Sports;
    }
}
