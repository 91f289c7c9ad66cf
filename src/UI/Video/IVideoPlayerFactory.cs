using PeldaRia.Video;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// Chooses and creates the route video player for the rider's preference and the platform.
    /// </summary>
    public interface IVideoPlayerFactory
    {
        VideoPlayerType ResolvePlayerPreference(VideoPlayerPreference playerPref);

        IVideoPlayer CreatePlayer(VideoPlayerPreference playerPref, GameObject gameObject);
    }
}
