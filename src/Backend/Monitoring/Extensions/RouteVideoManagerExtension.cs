/*
 * Lets callers pass a nullable route id; a null id reports status None without querying the
 * manager.
 */
using Sydenor.Backend.Route.Video;

namespace Sydenor.Backend.Monitoring.Extensions
{
    public static class RouteVideoManagerExtension
    {
        public static RouteVideoDownloadStatus GetVideoDownloadStatus(this RouteVideoManager manager, int? routeId)
            => routeId == null
                ? RouteVideoDownloadStatus.None
                : manager.GetVideoDownloadStatus(routeId.Value);
    }
}
