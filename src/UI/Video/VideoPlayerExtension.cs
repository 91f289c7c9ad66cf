using Sydenor.UI.Video;

namespace Sydenor.UI.Video
{
    public static class VideoPlayerExtension
    {
        public static bool IsCompatibleType(this VideoPlayerType thiz)
        {
            // Every type except the Sydenor player counts as a compatibility player.
            return thiz != VideoPlayerType.SydenorVideoPlayer;
        }
    }
}
