namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// A route video player component; VideoPlayerFactory adds it to the video's object.
    /// </summary>
    public class SydenorVideoPlayer : VideoPlayerBase
    {
        /// <summary>
        /// Gives the frames this player shows.
        /// </summary>
        public IFrameProvider FrameProvider { get; set; }
    }
}
