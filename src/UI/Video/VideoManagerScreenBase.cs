/*
 * Runs the video manager screen: Initialize takes RouteVideoManager from Caliburn.Micro's IoC
 * container. It then builds the title, a vertical scroll view, an empty-list label and a dialogs
 * view, and refreshes once. Update polls by unscaled time and refreshes every half second. Each
 * refresh matches the number of rows to the manager's video list and writes each video's status
 * and progress into the row at the same position. Row actions call the manager directly; cancel
 * and delete first go through a confirmation dialog. The delete or cancel then happens only when
 * that dialog's right button is clicked.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// The video manager: every route video known to RouteVideoManager, one row each, refreshed
    /// every half second while shown. Delete and cancel ask first; pause, continue and retry act at
    /// once. Escape and the close button close it.
    /// </summary>
    public class VideoManagerScreenBase : ScreenWithBackground
    {
        /// <summary>
        /// Seconds of unscaled time, so refreshing goes on even when the game's time scale is zero.
        /// </summary>
        private const float RefreshInterval = 0.5f;
        private const float ItemSpacing = 8;

        private readonly List<VideoManagerItemView> items = new List<VideoManagerItemView>();

        private RouteVideoManager videoManager;
        private TitleViewBase titleView;
        private UIScrollView scrollView;
        private UILabel noVideosLabel;
        private DialogsView dialogsView;
        /// <summary>
        /// Unscaled time at which the next refresh is due; every refresh pushes it on by
        /// RefreshInterval.
        /// </summary>
        private float nextRefreshTime;

        /// <summary>
        /// Whether a route may be picked from this screen; opened from a route's detail it is
        /// false, since that route is already chosen.
        /// </summary>
        public bool AllowsRouteSelection { get; set; } = true;

        public static VideoManagerScreenBase CreateScreen()
        {
            return UIScreen.CreateScreen<VideoManagerScreenBase>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;
            // Resolves the RouteVideoManager from Caliburn.Micro's IoC container.
            videoManager = IoC.Get<RouteVideoManager>();

            titleView = UIRect.Create<TitleViewDesktop>(transform);
            titleView.SetTitle(I18n.Other.Get("menuVideo"));
            titleView.CloseButtonAction = Close;

            scrollView = ScrollViewFactory.Create(transform);
            scrollView.name = nameof(scrollView);
            scrollView.Horizontal = false;

            noVideosLabel = LabelFactory.Create(transform, I18n.Other.Get("videoManagerNoVideos"), 18, FontTypeFace.Proportional);
            noVideosLabel.name = nameof(noVideosLabel);
            noVideosLabel.Color = Colors.White;

            // Created last, so the dialogs are the last child and drawn over the other views.
            dialogsView = UIRect.Create<DialogsView>(transform);

            // Fills the rows at once and sets the next poll half a second later.
            Refresh();
        }

        protected void Update()
        {
            if (Time.unscaledTime >= nextRefreshTime)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Adds or removes rows so there is one per video, then shows each video's state.
        /// </summary>
        private void Refresh()
        {
            nextRefreshTime = Time.unscaledTime + RefreshInterval;

            var infos = videoManager.GetVideoInfos();
            // Rows match videos by position, not by RouteId: surplus rows go from the end and new
            // ones are appended, then all are rewritten, so 3 rows and 2 videos lose the last row
            // and the first two show videos 0 and 1.
            while (items.Count > infos.Count)
            {
                Destroy(items[items.Count - 1].gameObject);
                items.RemoveAt(items.Count - 1);
            }

            while (items.Count < infos.Count)
            {
                items.Add(CreateItem());
            }

            for (int i = 0; i < infos.Count; i++)
            {
                var routeId = infos[i].RouteId;
                // Status and progress are asked of the manager for each route on every refresh.
                items[i].SetVideo(infos[i], videoManager.GetVideoDownloadStatus(routeId), videoManager.GetVideoDownloadProgress(routeId));
            }

            noVideosLabel.Active = infos.Count == 0;
            NeedsLayoutChildren = true;
        }

        private VideoManagerItemView CreateItem()
        {
            var item = UIRect.Create<VideoManagerItemView>(scrollView.Content.transform);
            item.PauseAction = view => videoManager.PauseVideoDownload(view.RouteId);
            // Continue and Retry both resume through the same ResumeVideoDownloadAsync call.
            item.ContinueAction = view => videoManager.ResumeVideoDownloadAsync(view.RouteId);
            item.RetryAction = view => videoManager.ResumeVideoDownloadAsync(view.RouteId);
            // The row is captured, so its RouteId is read only when the dialog's right button is
            // clicked.
            item.CancelAction = view =>
            {
                var dialog = dialogsView.ShowDialog<CancelVideoDownloadDialog>();
                dialog.RightButtonClickAction = () => videoManager.CancelVideoDownload(view.RouteId);
            };
            item.DeleteAction = view =>
            {
                var dialog = dialogsView.ShowDialog<DeleteVideoDialog>();
                dialog.RightButtonClickAction = () => videoManager.DeleteVideo(view.RouteId);
            };
            return item;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Size = new Vector2(Width, titleView.GetHeight());
            titleView.Position = Vector2.zero;

            // The list is at most 960 wide and otherwise 32 narrower than the screen: a 1280-wide
            // screen gives 960, an 800-wide one 768.
            scrollView.Size = new Vector2(Mathf.Min(Width - 32, 960), Height - titleView.Height - 32);
            scrollView.Layout(0.5f, 0f, 0.5f, 0f, 0f, titleView.Height + 16);

            var top = 0f;
            // Rows stack 8 apart; the content height includes a trailing 8, so 3 rows give 3 × 72
            // + 3 × 8 = 240, and no rows give 0.
            foreach (var item in items)
            {
                item.Size = new Vector2(scrollView.Width, VideoManagerItemView.ItemHeight);
                item.Position = new Vector2(0, top);
                top = item.Bottom + ItemSpacing;
            }

            scrollView.Content.Size = new Vector2(scrollView.Width, top);

            noVideosLabel.TrimSize();
            noVideosLabel.Layout();
        }
    }
}
