/*
 * Reports downloaded bytes against total bytes as a fraction, 0 when the total isn't positive; 50
 * of 200 gives 0.25.
 */
namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoDownloadProgress
    {
        public long DownloadedBytes;
        public long TotalBytes;
        public double Value => TotalBytes > 0 ? 1.0 * DownloadedBytes / TotalBytes : 0.0;

        public static RouteVideoDownloadProgress None => new RouteVideoDownloadProgress {DownloadedBytes = 0, TotalBytes = 0};
    }
}
