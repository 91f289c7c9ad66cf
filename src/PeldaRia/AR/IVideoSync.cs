namespace PeldaRia.AR
{
    /// <summary>
    /// Maps route distance to video frames and back for the video that plays under the AR scene.
    /// </summary>
    public interface IVideoSync
    {
        /// <summary>
        /// Index of the last frame of the video, the length of one lap in frames.
        /// </summary>
        int LastVideoFrame { get; }

        float GetVideoFrameAtDistance(float distance);

        float GetDistanceForVideoFrame(float frame);

        /// <summary>
        /// Speed of the camera in the video at the given distance, in meters per second.
        /// </summary>
        float GetVideoSpeedAtDistance(float distance);
    }
}
