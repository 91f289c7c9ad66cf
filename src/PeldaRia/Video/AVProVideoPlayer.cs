namespace PeldaRia.Video
{
    /// <summary>
    /// A route video player component; VideoPlayerFactory adds it to the video's object.
    /// </summary>
    public class AVProVideoPlayer : VideoPlayerBase
    {
    }
}
