using UnityEngine;

namespace PeldaRia.Video
{
    /// <summary>
    /// A route video player component; VideoPlayerFactory adds it to the video's object.
    /// </summary>
    public class UnityVideoPlayer : MonoBehaviour, IVideoPlayer
    {
        public Renderer VideoRenderer => GetComponent<Renderer>();

        public float CurrentFrame { get; private set; }

        public float FrameRate { get; private set; }

        public bool IsRear { get; private set; }
    }
}
