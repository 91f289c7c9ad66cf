using UnityEngine;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// A route video player component; VideoPlayerFactory adds it to the video's object.
    /// </summary>
    public class SydenorVideoPlayer : MonoBehaviour, IVideoPlayer
    {
        /// <summary>
        /// Gives the frames this player shows.
        /// </summary>
        public IFrameProvider FrameProvider { get; set; }

        public Renderer VideoRenderer => GetComponent<Renderer>();

        public float CurrentFrame { get; private set; }

        public float FrameRate { get; private set; }

        public bool IsRear { get; private set; }
    }
}
