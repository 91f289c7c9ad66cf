/*
 * Each With call adds one fact about the ride's video playback (route, quality, player preference,
 * player type, downloaded or not) and returns a builder for the next call, and SendAsync then
 * sends what was collected.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Settings;
using Sydenor.UI.Video;

namespace Sydenor.UI.RemoteAnalytics
{
    /// <summary>
    /// Builder of the event telling which video player a ride used.
    /// </summary>
    public interface IVideoPlayerUsedEventDataCollector
    {
        IVideoPlayerUsedEventDataCollector WithRoutId(int routeId);

        IVideoPlayerUsedEventDataCollector WithVideoQuality(int quality);

        IVideoPlayerUsedEventDataCollector WithPlayerPreferences(VideoPlayerPreference pref);

        IVideoPlayerUsedEventDataCollector WithVideoPlayerType(VideoPlayerType type);

        IVideoPlayerUsedEventDataCollector WithDownloadedVideo(bool wasDownloaded);

        Task SendAsync();
    }
}
