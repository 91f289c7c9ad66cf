/*
 * Reduces a route video download status to one of three monitoring labels: no video, downloading
 * or downloaded.
 */
using System;
using Sydenor.Backend.Route.Video;

namespace Sydenor.Backend.Monitoring.Extensions
{
    public static class RouteVideoDownloadStatusExtension
    {
        public static string ToMonitoringString(this RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                // Cancelling, cancelled and failed downloads are reported the same as no download
                // at all, while pausing and paused ones still count as downloading.
                case RouteVideoDownloadStatus.None:
                case RouteVideoDownloadStatus.Cancelling:
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                    return "novideo";
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Paused:
                    return "downloading";
                case RouteVideoDownloadStatus.Done:
                    return "downloaded";
                default:
                    // Any value not listed above throws rather than getting a label.
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
