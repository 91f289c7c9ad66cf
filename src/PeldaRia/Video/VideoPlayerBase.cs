/*
 * Tracks playback as a fractional frame number. Open stores the URL and rewinds, Play and Pause
 * toggle IsPaused, and Seek jumps. Each Update advances the frame by elapsed time × FrameRate ×
 * PlaybackSpeed while playing. Every position goes through ClampFrame, which keeps it between 0
 * and the last frame once StreamFrameCount is set. Update also mirrors IntendedRear into IsRear
 * and, once a renderer exists, creates a single texture for the material.
 */
using UnityEngine;

namespace PeldaRia.Video
{
    /// <summary>
    /// Common part of the route video players: opens a video and advances its frames with time at
    /// the playback speed; the first shown frame is set as the renderer's "_CurrentFrame" texture.
    /// </summary>
    public abstract class VideoPlayerBase : MonoBehaviour, IVideoPlayer
    {
        /// <summary>
        /// Frame rate of the route videos.
        /// </summary>
        public const float DefaultFrameRate = 30f;

        private const string CurrentFrameTexture = "_CurrentFrame";

        private Texture2D frameTexture;

        public Renderer VideoRenderer => GetComponent<Renderer>();

        public float CurrentFrame { get; private set; }

        public float FrameRate { get; private set; } = DefaultFrameRate;

        public bool IsRear { get; private set; }

        public bool IntendedRear { get; set; }

        public bool Initialized { get; private set; }

        public bool IsPaused { get; private set; } = true;

        public int StreamFrameCount { get; set; }

        public float PlaybackSpeed { get; set; } = 1f;

        public string Url { get; private set; }

        public void Open(string url)
        {
            Url = url;
            CurrentFrame = 0;
            // Only a non-empty URL marks the player initialized. Otherwise Update does nothing
            // past mirroring IsRear.
            Initialized = !string.IsNullOrEmpty(url);
        }

        public void Play()
        {
            IsPaused = false;
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Seek(float frame)
        {
            CurrentFrame = ClampFrame(frame);
        }

        protected virtual void Update()
        {
            // Copied before the Initialized check, so IsRear follows IntendedRear even with
            // nothing open.
            IsRear = IntendedRear;
            if (!Initialized)
            {
                return;
            }

            if (!IsPaused)
            {
                // At 30 fps and speed 1, a 0.02 s frame adds 0.6 frames; speed 2 adds 1.2.
                CurrentFrame = ClampFrame(CurrentFrame + Time.deltaTime * FrameRate * PlaybackSpeed);
            }

            // The null check makes the texture once; later Updates reuse it.
            if (frameTexture == null && VideoRenderer != null)
            {
                frameTexture = new Texture2D(1, 1);
                VideoRenderer.material.SetTexture(CurrentFrameTexture, frameTexture);
            }
        }

        private float ClampFrame(float frame)
        {
            if (frame < 0)
            {
                return 0;
            }
            // A StreamFrameCount of 0 or less means no upper bound. With 100 frames, 120.5 clamps
            // to 99.
            return StreamFrameCount > 0 && frame > StreamFrameCount - 1 ? StreamFrameCount - 1 : frame;
        }
    }
}
