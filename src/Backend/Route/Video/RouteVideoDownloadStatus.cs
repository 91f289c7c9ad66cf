/*
 * Download lifecycle states; Pausing and Cancelling are the transitional steps before Paused and
 * Cancelled.
 */
namespace Sydenor.Backend.Route.Video
{
    public enum RouteVideoDownloadStatus
    {
        None,
        Running,
        Pausing,
        Paused,
        Cancelling,
        Cancelled,
        Failed,
        Done 
    }

}
