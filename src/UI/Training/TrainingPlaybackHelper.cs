using Sydenor.UI.AR;
using Sydenor.UI.Video;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Pauses and resumes what plays along with a training: the route video and the AR riders.
    /// Either may be missing (a ride without video or AR).
    /// </summary>
    public class TrainingPlaybackHelper
    {
        private readonly RouteVideo video;
        private readonly TrainingARController arController;

        public TrainingPlaybackHelper(RouteVideo video, TrainingARController arController)
        {
            this.video = video;
            this.arController = arController;
        }

        public void Pause()
        {
            if (video != null && video.VideoPlayer != null)
            {
                video.VideoPlayer.Pause();
            }
            if (arController != null)
            {
                arController.Pause();
            }
        }

        public void Resume()
        {
            if (video != null && video.VideoPlayer != null)
            {
                video.VideoPlayer.Play();
            }
            if (arController != null)
            {
                arController.Resume();
            }
        }
    }
}
