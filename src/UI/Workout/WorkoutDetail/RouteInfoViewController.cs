/*
 * Drives the download button of the RouteInfoView on the same GameObject. It keeps the current
 * route and polls RouteVideoManager every half second while enabled, pushing the status and
 * progress to the view. It starts downloads through a quality selection screen and resumes paused
 * ones, in each case after checking free space. It also opens the video manager screen. Until
 * SetRoute receives a non-null route, polling, downloading and the status and progress queries do
 * nothing or return None.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class RouteInfoViewController : ViewController
    {
        /// <summary>
        /// Invoked when the free space check fails, both when starting and when resuming a
        /// download.
        /// </summary>
        public Action NotEnoughSpaceForVideoDownloadAction { get; set; }

        private RouteVideoManager videoManager;

        private RouteInfoView view;
        private RouteInfoData routeInfo;

        protected override void Awake()
        {
            base.Awake();

            // Resolved from the Caliburn.Micro IoC container.
            videoManager = IoC.Get<RouteVideoManager>();

            view = GetComponent<RouteInfoView>();
        }

        private void OnEnable()
        {
            // Polls immediately and then every 0.5 seconds. OnDisable stops it, so a hidden card
            // does not poll.
            InvokeRepeating(nameof(UpdateVideoDownload), 0, 0.5f);
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateVideoDownload));
        }

        public void SetRoute(RouteInfoData routeInfo, UnitSystem unitSystem, bool isSelectedRoute)
        {
            // A null route is ignored, and the previously shown route stays.
            if(routeInfo == null)
            {
                return;
            }

            this.routeInfo = routeInfo;

            view.SetRoute(routeInfo, unitSystem, isSelectedRoute);
            // Refreshes the download state at once instead of waiting for the next poll.
            UpdateVideoDownload();

            view.LayoutChildrenIfNeeded();
        }

        public void ShowVideoManager()
        {
            var screen = VideoManagerScreenBase.CreateScreen();
            screen.AllowsRouteSelection = false;

            GetComponentInParent<ScreensController>().Push(screen);
        }

        public void DownloadVideo()
        {
            if (routeInfo == null)
                return;

            if (!routeInfo.HasVideo)
                return;

            var screen = UIRect.Create<VideoQualityScreen>();
            GetComponentInParent<ScreensController>().Push(screen);
            // The chosen quality comes back through this callback, which starts the download in
            // DownloadVideoWithData.
            screen.VideoQualityChosen = DownloadVideoWithData;
            screen.SetRouteInfo(routeInfo);
        }

        public bool ResumeVideoDownload()
        {
            // The stored video info supplies the size needed for the free space check. The method
            // returns false without resuming when there is no info or not enough space.
            var info = videoManager.GetVideoInfo(routeInfo.Id);
            if (info == null)
            {
                return false;
            }

            if (!CheckFreeSpace(info.Size))
            {
                NotEnoughSpaceForVideoDownloadAction?.Invoke();
                return false;
            }

            bool result = videoManager.ResumeVideoDownloadAsync(routeInfo.Id);

            UpdateVideoDownload();

            return result;
        }

        public RouteVideoDownloadStatus GetVideoDownloadStatus()
        {
            if (routeInfo == null)
            {
                return RouteVideoDownloadStatus.None;
            }

            return videoManager.GetVideoDownloadStatus(routeInfo.Id);
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress()
        {
            if (routeInfo == null)
            {
                return RouteVideoDownloadProgress.None;
            }

            return videoManager.GetVideoDownloadProgress(routeInfo.Id);
        }

        private void DownloadVideoWithData(RouteVideoData videoData)
        {
            if (videoData == null)
            {
                return;
            }

            if (!CheckFreeSpace(videoData.Size))
            {
                NotEnoughSpaceForVideoDownloadAction?.Invoke();
                return;
            }

            // The route's supported sports and name are passed along with the chosen video data
            // when the download starts.
            SportFlags supportedSports = RouteUtils.GetSupportedSportsForRoute(routeInfo);
            videoManager.StartVideoDownloadAsync(routeInfo.Id, videoData, supportedSports, routeInfo.Name);

            UpdateVideoDownload();
        }

        private void UpdateVideoDownload()
        {
            if (routeInfo == null)
            {
                return;
            }

            view.SetDownloadStatus(GetVideoDownloadStatus());

            // Clamped to the 0 to 1 range that FillAmount expects. For example, 1.2 becomes 1.
            float progress = Mathf.Clamp01((float)GetVideoDownloadProgress().Value);
            view.SetDownloadProgress(progress);
        }

        private bool CheckFreeSpace(long videoSize)
        {
            var freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            // Passes when free space reaches the video size, or when the manager reports -1 or
            // less. For example, 500 free for an 800 video fails.
            return freeSpace <= -1 || freeSpace >= videoSize;
        }
    }
}
