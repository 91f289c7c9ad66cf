using System.Collections.Generic;
using Caliburn.Micro;
using PeldaRia.Video;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// The route video of a training: its object holds the video player that the rider's
    /// preference chooses, the renderer it is drawn with, the camera and the VideoPlayerControl
    /// that keeps the video at the followed rider's distance.
    /// </summary>
    public class RouteVideo : MonoBehaviour
    {
        public IVideoPlayer VideoPlayer { get; private set; }

        public VideoPlayerControl VideoPlayerControl { get; private set; }

        public Camera UnityCamera { get; private set; }

        /// <summary>
        /// The rider the video follows.
        /// </summary>
        public IRouteRider Rider { get; set; }

        /// <summary>
        /// Speed of the followed rider in meters per second, 0 without one.
        /// </summary>
        public float Speed => Rider != null ? (float)Rider.Speed : 0f;

        public VideoSource VideoSource { get; private set; }

        /// <summary>
        /// True once the video is opened and its first frame is shown.
        /// </summary>
        public bool Prepared => VideoPlayer != null && VideoPlayer.Initialized && VideoPlayer.VideoRenderer != null;

        public int Laps { get; private set; } = 1;

        public double LapLength { get; private set; }

        private void Awake()
        {
            gameObject.AddComponent<MeshRenderer>();
            UnityCamera = gameObject.AddComponent<Camera>();
            var preference = IoC.Get<IUserManager>().GetSettings().VideoPlayerPreference;
            VideoPlayer = IoC.Get<IVideoPlayerFactory>().CreatePlayer(preference, gameObject);
            VideoPlayerControl = gameObject.AddComponent<VideoPlayerControl>();
        }

        public void SetVideoPoints(List<RouteVideoPointData> points)
        {
            VideoPlayerControl.VideoSyncSource = new VideoSyncSource(points, VideoPlayer.FrameRate);
        }

        /// <summary>
        /// Opens the video and starts it; streamFrameCount is the video's number of frames when known
        /// (the AR camera positions), else 0.
        /// </summary>
        public void SetVideoUrl(string url, VideoSource source, int streamFrameCount)
        {
            VideoSource = source;
            VideoPlayer.StreamFrameCount = streamFrameCount;
            VideoPlayer.Open(url);
            VideoPlayerControl.UpdateVideoPlaybackSpeed();
            VideoPlayer.Play();
        }

        public void SetMultiLap(int laps, double lapLength)
        {
            Laps = laps;
            LapLength = lapLength;
        }
    }
}
