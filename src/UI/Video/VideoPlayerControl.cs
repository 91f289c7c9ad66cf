using System;
using PeldaRia.AR;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// Keeps the route video at the frame of the followed rider's distance: the playback speed
    /// follows the rider's speed against the camera's speed in the video, and a gap of more than a
    /// second of frames is closed by seeking while AllowUpdate is set.
    /// </summary>
    public class VideoPlayerControl : MonoBehaviour
    {
        private const float MaxPlaybackSpeed = 4f;

        private RouteVideo routeVideo;

        /// <summary>
        /// Frames the video is shown ahead of the distance, so that it matches the AR scene.
        /// </summary>
        public int VideoFrameOffset { get; set; }

        /// <summary>
        /// The AR route of the video, when it has one.
        /// </summary>
        public ARRoute Route { get; set; }

        public IVideoSync VideoSyncSource { get; set; }

        /// <summary>
        /// Meters the camera stays behind the rider; negative in front of it (rear video).
        /// </summary>
        public float CameraFollowDistance { get; set; }

        /// <summary>
        /// Meters between the distance of the frame shown and the distance the camera should be at.
        /// </summary>
        public float CameraDistanceError { get; private set; }

        public float FrameIndexDistanceCorrection { get; set; }

        /// <summary>
        /// While set, the video stays at FixedVideoFrame.
        /// </summary>
        public bool IsTimeFixed { get; set; }

        public float FixedVideoFrame { get; set; }

        /// <summary>
        /// Seeking to the rider's frame is allowed; cleared for a while after the distance jumps.
        /// </summary>
        public bool AllowUpdate { get; set; } = true;

        private void Awake()
        {
            routeVideo = GetComponent<RouteVideo>();
        }

        private void Update()
        {
            UpdateVideoPlaybackSpeed();
        }

        public void UpdateVideoPlaybackSpeed()
        {
            var player = routeVideo != null ? routeVideo.VideoPlayer : null;
            var rider = routeVideo != null ? routeVideo.Rider : null;
            if (player == null || rider == null || VideoSyncSource == null || !player.Initialized)
            {
                return;
            }

            float cameraDistance = (float)rider.LapDistance - CameraFollowDistance;
            float targetFrame = IsTimeFixed ? FixedVideoFrame : VideoSyncSource.GetVideoFrameAtDistance(cameraDistance) + VideoFrameOffset;
            CameraDistanceError = Math.Abs(VideoSyncSource.GetDistanceForVideoFrame(player.CurrentFrame - VideoFrameOffset) - cameraDistance);

            float frameGap = targetFrame - player.CurrentFrame;
            if (AllowUpdate && Math.Abs(frameGap) > player.FrameRate)
            {
                player.Seek(targetFrame);
                frameGap = 0;
            }

            if (IsTimeFixed)
            {
                player.PlaybackSpeed = 0;
                return;
            }

            float videoSpeed = VideoSyncSource.GetVideoSpeedAtDistance(cameraDistance);
            float speed = videoSpeed > 0 ? (float)routeVideo.Speed / videoSpeed : 0;
            // Closes a small gap within about two seconds instead of seeking.
            speed += frameGap / (2 * player.FrameRate);
            player.PlaybackSpeed = Mathf.Clamp(speed, 0, MaxPlaybackSpeed);
        }
    }
}
