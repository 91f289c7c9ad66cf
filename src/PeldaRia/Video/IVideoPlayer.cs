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
    }
}
