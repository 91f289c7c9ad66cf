/*
 * Shared controller for the route detail panel. In Awake it gets the video manager and the route
 * manager from IoC and finds its view on the same GameObject. While the panel is enabled, it polls
 * the subclass's UpdateVideoDownload. Every video action (download, resume, pause, cancel, delete,
 * status) uses the Id of the stored routeInfo. A download goes in two steps: DownloadVideo opens a
 * quality picker, and the picker's callback checks free space before starting the async download.
 * Subclasses decide how info and detail data reach the view.
 */
using System;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Caliburn.Micro;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public abstract class RouteDetailViewControllerBase : ViewController
    {
        /// <summary>
        /// ChangeRoute invokes this action. If it was never assigned, ChangeRoute does nothing.
        /// </summary>
        public Action ChangeRouteAction { private get; set; }
        /// <summary>
        /// Passed to the free-space checks so they can show their dialog in this view.
        /// </summary>
        public DialogsView DialogsView { private get; set; }
        public bool RouteLoaded { get; private set; }

        protected RouteVideoManager videoManager;
        protected RouteManager baseRouteManager;
        protected RouteInfoData routeInfo;
        protected RouteDetailViewBase view;

        public abstract void SetInfoData(RouteInfoData routeInfo, UnitSystem unitSystem);
        public abstract void SetDetailData(RouteDetailData routeDetail, UnitSystem unitSystem);
        protected abstract void UpdateVideoDownload();

        protected override void Awake()
        {
            base.Awake();

            videoManager = IoC.Get<RouteVideoManager>();
            baseRouteManager = IoC.Get<RouteManager>();
            // The controller must sit next to a RouteDetailViewBase component on the same
            // GameObject.
            view = GetComponent<RouteDetailViewBase>();
        }

        private void OnEnable()
        {
            // Unity's InvokeRepeating finds the method by its name string and calls it at once,
            // then every 0.2 seconds. Renaming UpdateVideoDownload silently stops this polling.
            InvokeRepeating("UpdateVideoDownload", 0, 0.2f);
        }

        private void OnDisable()
        {
            // Stops the polling while the panel is hidden. OnEnable starts it again.
            CancelInvoke("UpdateVideoDownload");
        }

        public RouteInfoData InfoData()
        {
            return routeInfo;
        }

        public void ChangeRoute()
        {
            ChangeRouteAction?.Invoke();
        }

        public void ShowVideoManager()
        {
            // The screen is pushed onto the nearest ScreensController among the parents. This
            // method is also the callback for the free-space check, so the user can open the video
            // manager from there.
            var screen = VideoManagerScreenBase.CreateScreen();
            GetComponentInParent<ScreensController>().Push(screen);
        }

        private void DownloadVideoWithData(RouteVideoData videoData)
        {
            if (videoData == null) return;
            // If the free-space check returns false, the download is abandoned.
            if (!videoManager.CheckFreeSpaceForVideoDownload(videoData.Size, DialogsView, ShowVideoManager))
                return;
            var supportedSportsForRoute = RouteUtils.GetSupportedSportsForRoute(routeInfo);
            videoManager.StartVideoDownloadAsync(routeInfo.Id, videoData, supportedSportsForRoute, routeInfo.Name);
        }

        public void DownloadVideo()
        {
            // Without a route, or for a route with no video, no quality screen opens.
            if (routeInfo == null) return;
            if (!routeInfo.HasVideo) return;

            var selectionScreen = UIRect.Create<VideoQualityScreen>();
            GetComponentInParent<ScreensController>().Push(selectionScreen);

            // The callback is set after the push. The RouteVideoData the user picks goes to
            // DownloadVideoWithData.
            selectionScreen.VideoQualityChosen = DownloadVideoWithData;
            selectionScreen.SetRouteInfo(routeInfo);
        }

        public bool ResumeVideoDownload()
        {
            // If the manager has no video info, the free-space check is skipped and the resume is
            // attempted directly. A failed space check returns false without resuming.
            var videoInfo = videoManager.GetVideoInfo(routeInfo.Id);
            if (videoInfo != null && !videoManager.CheckFreeSpaceForVideoDownload(videoInfo.Size, DialogsView, ShowVideoManager))
                return false;
            return videoManager.ResumeVideoDownloadAsync(routeInfo.Id);
        }

        /// <summary>
        /// Like Resume, Cancel and Delete, this expects routeInfo to be set. Only the status and
        /// progress getters check it for null.
        /// </summary>
        public void PauseVideoDownload()
        {
            videoManager.PauseVideoDownload(routeInfo.Id);
        }

        public void CancelVideoDownload()
        {
            videoManager.CancelVideoDownload(routeInfo.Id);
        }

        public bool DeleteVideo()
        {
            return videoManager.DeleteVideo(routeInfo.Id);
        }

        public RouteVideoDownloadStatus GetVideoDownloadStatus()
        {
            // Returns None when no route is stored, so the repeating poll works before the first
            // SetInfoData.
            return routeInfo != null
                ? videoManager.GetVideoDownloadStatus(routeInfo.Id)
                : RouteVideoDownloadStatus.None;
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress()
        {
            return routeInfo != null
                ? videoManager.GetVideoDownloadProgress(routeInfo.Id)
                : RouteVideoDownloadProgress.None;
        }

        public float GetRouteProgress(RouteInfoData route)
        {
            return baseRouteManager.GetRouteProgress(route);
        }
    }
}
