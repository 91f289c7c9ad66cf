/*
 * Declares video player contracts and shared types: player lifecycle calls, texture production,
 * subtitle loading, enums for orientation, stereo layout, video mapping and web library choice,
 * and a time range struct.
 */
namespace RenderHeads.Media.AVProVideo
{
    using UnityEngine;

    public interface IMediaPlayer
    {
        void OnEnable();
        void Update();
        void Render();
    }

    public interface IMediaProducer
    {
        int GetTextureCount();
        /// <summary>
        /// The index defaults to 0, the first texture.
        /// </summary>
        Texture GetTexture(int index = 0);
        int GetTextureFrameCount();
        bool SupportsTextureFrameCount();
        long GetTextureTimeStamp();
        bool RequiresVerticalFlip();
        Matrix4x4 GetYpCbCrTransform();
    }

    public interface IMediaSubtitles
    {
        bool LoadSubtitlesSRT(string data);
        int GetSubtitleIndex();
        string GetSubtitleText();
    }

    public enum Orientation
    {
        Landscape = 0,
        LandscapeFlipped,
        Portrait,
        PortraitFlipped
    }

    public enum StereoEye
    {
        Both = 0,
        Left,
        Right
    }

    public enum StereoPacking
    {
        None = 0,
        TopBottom,
        LeftRight,
        CustomUV
    }

    /// <summary>
    /// Stores a duration rather than an end, so the end is startTime plus duration; for example,
    /// 2.5 and 4 give 6.5.
    /// </summary>
    public struct TimeRange
    {
        public float startTime;
        public float duration;
    }

    public enum VideoMapping
    {
        Unknown = 0,
        Normal,
        EquiRectangular360,
        EquiRectangular180,
        CubeMap3x2
    }

    /// <summary>
    /// This static class holds nothing but the ExternalLibrary enum, which it scopes under WebGL.
    /// </summary>
    public static class WebGL
    {
        public enum ExternalLibrary
        {
            None = 0,
            DashJs,
            HlsJs,
            Custom
        }
    }
}
