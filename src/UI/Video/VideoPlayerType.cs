namespace Sydenor.UI.Video
{
    /// <summary>
    /// The video player component that plays the route video.
    /// </summary>
    public enum VideoPlayerType
    {
        SydenorVideoPlayer,
        UnityVideoPlayer,
        AvProVideoPlayer
    }
}
