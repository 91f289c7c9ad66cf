using UnityEngine;

namespace PeldaRia.Video
{
    /// <summary>
    /// The route video player, got with IoC.Get&lt;IVideoPlayer&gt;(); AR objects place themselves
    /// by its current frame.
    /// </summary>
    public interface IVideoPlayer
    {
        /// <summary>
        /// The renderer the video is drawn with; it is switched off while a panorama is shown.
        /// </summary>
        Renderer VideoRenderer { get; }

        /// <summary>
        /// The video frame shown now, fractional between frames.
        /// </summary>
        float CurrentFrame { get; }

        /// <summary>
        /// Frames per second of the video.
        /// </summary>
        float FrameRate { get; }

        /// <summary>
        /// True while the rear-facing video plays.
        /// </summary>
        bool IsRear { get; }

        /// <summary>
        /// The camera direction asked for; IsRear follows it once the player has switched.
        /// </summary>
        bool IntendedRear { get; set; }

        /// <summary>
        /// True once a video has been opened.
        /// </summary>
        bool Initialized { get; }

        bool IsPaused { get; }

        /// <summary>
        /// Number of frames of a streamed video; 0 when unknown.
        /// </summary>
        int StreamFrameCount { get; set; }

        /// <summary>
        /// Playback speed, 1 for the video's own pace.
        /// </summary>
        float PlaybackSpeed { get; set; }

        void Open(string url);

        void Play();

        void Pause();

        void Seek(float frame);
    }
}
