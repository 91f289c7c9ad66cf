/*
 * Builds and refreshes a rounded route card: a background image (the video screenshot or a
 * placeholder), an elevation profile over its top half, labels for name, length, climb, estimated
 * time and personal record, and a video download button with a progress bar. Awake attaches a
 * RouteDetailViewController, and the view asks it for progress and download status and sends
 * download actions through it. Initialize creates the child views. The UpdateView overloads fill
 * them from route data and set NeedsLayoutChildren, so LayoutChildren sizes and places them
 * afterwards.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Dashboard.Enums;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using Sydenor.Utils;

using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Route {
    /// <summary>
    /// Download state reaches the card through UpdateDownloadStatus and UpdateDownloadProgress,
    /// while clicks are answered from the controller's live status.
    /// </summary>
    public class RouteDetailRegularView : RouteDetailViewBase {
        /// <summary>
        /// Resources.Load paths are relative to a Resources folder and carry no file extension.
        /// </summary>
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string DistanceIconPath = "Images/Icons/icon-dist";
        private const string ClimbIconPath = "Images/Icons/icon-asc";
        private const string DownloadIconPath = "Images/Icons/b-icon-download";
        private const string StopWatchIconPath = "Images/Icons/icon-stopwatch";
        private const string PRIconPath = "Images/Icons/icon-pr";

        protected UICachedRawImageView backgroundImageView;
        protected RouteProfileRawImageView profileImageView;
        protected UIRect routeInfo;
        protected UIRect routeLengthClimb;
        protected UIRect routeVideo;
        protected UIProgressBar videoDownloadProgressBar;
        protected RouteSelectionType selectedRouteDuration;
        protected int[] recommendedRoutesIDs;       
        
        protected UIImageLabel routePersonalRecordLabel;
        protected UIImageLabel estimatedRouteTimeLabel;

        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UIImageLabel routeClimbLabel;
        private UILabel noVideoLabel;
        private VerticalLayoutGroup layout;
        private HorizontalLayoutGroup routeLengthClimbLayout;
        /// <summary>
        /// Starting at Done means a first UpdateDownloadStatus(Done) call returns early and leaves
        /// the button text unset, while any other first status passes through.
        /// </summary>
        private RouteVideoDownloadStatus lastDownloadVideoStatus = RouteVideoDownloadStatus.Done;
        protected override void Awake() {
            base.Awake();
            // The controller is added to the same GameObject, and every data query and download
            // action below goes through it.
            Controller = gameObject.AddComponent<RouteDetailViewController>();
        }
        protected override void Initialize() {
            base.Initialize();

            backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
            // Multiplies each channel of the texture by 0.75, so a white texel shows as 0.75 gray.
            backgroundImageView.Color = new Color(1f * 0.75f, 1f * 0.75f, 1f * 0.75f);
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);

            backgroundImageView.SetCornerRadius(16f);
            // With a corner radius, masking clips every child created under the background to its
            // rounded corners.
            backgroundImageView.MaskChildren = true;

            routeInfo = UIRect.Create<UIRect>(backgroundImageView.transform, "routeInfo");
            routeInfo.Size = new Vector2(255, 85);

            layout = routeInfo.gameObject.AddComponent<VerticalLayoutGroup>();

            routeNameLabel = LabelFactory.Create(routeInfo.transform, 25);
            routeNameLabel.name = "routeNameLabel";

            // Long names shrink from the starting size of 25 down to 14, and text that still
            // doesn't fit is truncated rather than spilling below.
            routeNameLabel.EnableAutoSizing = true;
            routeNameLabel.FontSizeMin = 14f;

            routeNameLabel.Color = Colors.White;
            routeNameLabel.Alignment = TextAnchor.MiddleLeft;

            routeNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            // Created after routeInfo under the same parent, so as a later sibling it renders on
            // top of it in Unity UI.
            profileImageView = UIRect.Create<RouteProfileRawImageView>(backgroundImageView.transform, "profileImageView");
            profileImageView.BackgroundColor = new Color(0f, 0f, 0f, 0f);

            profileImageView.SetCornerRadius(16f);
            profileImageView.MaskChildren = true;

            routeLengthClimb = UIRect.Create<UIRect>(routeInfo.transform, "routeLengthClimb");
            routeLengthClimbLayout = routeLengthClimb.AddComponent<HorizontalLayoutGroup>();

            routeLengthLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(DistanceIconPath), null, 16);
            routeLengthLabel.name = "routeLengthLabel";

            routeLengthLabel.Label.Color = Colors.LightGray;
            routeLengthLabel.Label.Alignment = TextAnchor.MiddleLeft;
            // The icon is shown at half its sprite's pixel size, so a 32x32 sprite is drawn at
            // 16x16.
            routeLengthLabel.Image.Size = routeLengthLabel.Image.NativeSize / 2f;

            routeClimbLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(ClimbIconPath), null, 16);
            routeClimbLabel.name = "routeClimbLabel";

            routeClimbLabel.Label.Color = Colors.LightGray;
            routeClimbLabel.Label.Alignment = TextAnchor.MiddleLeft;
            routeClimbLabel.Image.Size = routeClimbLabel.Image.NativeSize / 2f;           

            routeVideo = UIRect.Create<UIRect>(backgroundImageView.transform, "routeVideo");
            routeVideo.Size = new Vector2(245, 44);

            // The button text starts empty, and UpdateDownloadStatus fills it with the localized
            // status or progress.
            DownloadButton = CreateButton("DownloadButton", routeVideo.transform, "", DownloadIconPath, OnDownloadButtonClicked, 35f / 4f);            
            estimatedRouteTimeLabel = ImageLabelFactory.Create(routeInfo.transform, Resources.Load<Sprite>(StopWatchIconPath), null, 16);
            estimatedRouteTimeLabel.Label.Color = Colors.LightGray;
            estimatedRouteTimeLabel.Image.Size = new Vector2(16f, 16f);
            estimatedRouteTimeLabel.Image.Color = Colors.LightGray;
            estimatedRouteTimeLabel.HorizontalAlignment = HorizontalAlignment.Left;

            routePersonalRecordLabel = ImageLabelFactory.Create(routeInfo.transform, Resources.Load<Sprite>(PRIconPath), null, 19);
            routePersonalRecordLabel.name = "routePersonalRecordLabel";
            routePersonalRecordLabel.Image.Size = routePersonalRecordLabel.Image.NativeSize / 2f;
            routePersonalRecordLabel.Label.Color = Colors.White;
            routePersonalRecordLabel.HorizontalAlignment = HorizontalAlignment.Left;

            noVideoLabel = LabelFactory.Create(routeVideo.transform, 19);
            noVideoLabel.name = "noVideoLabel";

            noVideoLabel.Color = Colors.White;
            noVideoLabel.Text = I18n.Dashboard.Get("routeDetailNoVideoLabel");

            videoDownloadProgressBar = UIRect.Create<UIProgressBar>(backgroundImageView.transform, "videoDownloadProgressBar");
            videoDownloadProgressBar.Height = 10;
            videoDownloadProgressBar.BackgroundColor = Colors.White20;
            videoDownloadProgressBar.FillView.BackgroundColor = Colors.Blue;
            videoDownloadProgressBar.Hidden = true;

            routeClimbLabel.Image.Color = Colors.LightGray;
            routeLengthLabel.Image.Color = Colors.LightGray;

            // The waiting indicator is tied to the background image, so it covers the card's
            // visible area.
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform, null);
            waitingIndicator.SetTarget(backgroundImageView);
        }

        /// <summary>
        /// Fills every label from the summary data, shows the download and watch buttons only when
        /// the route has a video (otherwise the no-video label), and always shows the estimated
        /// time; the RouteDetailData overload can then hide it.
        /// </summary>
        public override void UpdateView(RouteInfoData route, UnitSystem unitSystem) {
            // Reloading the placeholder when no screenshot exists keeps an earlier route's image
            // from staying on screen after an update.
            if (route.VideoScreen != null)
            {
                backgroundImageView.Url = route.VideoScreen;
            }
            else
            {
                backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            }
            profileImageView.Url = route.Profile;
            profileImageView.Progress = Controller.GetRouteProgress(route);
            routeNameLabel.Text = route.Name;
            // The length and climb labels are checked for destruction before use, so updates
            // reaching a torn-down card skip them.
            if(!routeLengthLabel.IsDestroyed())
            {
                routeLengthLabel.Text = Units.FormatDistance(route.Length, unitSystem);
                // Trimming after setting text gives the horizontal layout group the label's new
                // width.
                routeLengthLabel.TrimSize();
            }
            if(!routeClimbLabel.IsDestroyed())
            {
                routeClimbLabel.Text = Units.FormatClimb(route.Upclimb, unitSystem);
                routeClimbLabel.TrimSize();
            }
            DownloadButton.Active = route.HasVideo;
            // WatchButton comes from the base class and may be null, so it is only toggled when
            // present.
            if(WatchButton != null)
                WatchButton.Active = route.HasVideo;
            noVideoLabel.Active = !route.HasVideo;
            estimatedRouteTimeLabel.Label.Text = TimeFormatter.Format(route.EstimatedTime, TimeFormat.Style1);
            estimatedRouteTimeLabel.TrimSize();
            estimatedRouteTimeLabel.Active = true;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// A null route hides both time labels and leaves the rest unchanged. Otherwise the summary
        /// is applied first, then the record decides which time shows: 0 seconds shows the
        /// estimate, 754 seconds shows the record formatted from 754, and a negative value hides
        /// both.
        /// </summary>
        public override void UpdateView(RouteDetailData route, UnitSystem unitSystem) {
            if (route == null) {
                estimatedRouteTimeLabel.Active = false;
                routePersonalRecordLabel.Active = false;
                return;
            }
            UpdateView(route.RouteInfo, unitSystem);
            routePersonalRecordLabel.Text = TimeFormatter.Format(route.UserRecord.TotalSeconds, TimeFormat.Style1);
            routePersonalRecordLabel.TrimSize();
            estimatedRouteTimeLabel.Active = route.UserRecord.TotalSeconds == 0;
            routePersonalRecordLabel.Active = route.UserRecord.TotalSeconds > 0;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Re-reads only the profile URL and progress from the controller's current route and
        /// leaves every label untouched.
        /// </summary>
        public override void RefreshView() {
            var route = Controller.InfoData();
            profileImageView.Url = route.Profile;
            profileImageView.Progress = Controller.GetRouteProgress(route);
        }

        public override void UpdateDownloadStatus(RouteVideoDownloadStatus status) {
            // A repeated status is ignored except for Running. Paused followed by Paused does
            // nothing, but each Running call recomputes the text, because that text carries the
            // current progress.
            if(lastDownloadVideoStatus == status && lastDownloadVideoStatus != RouteVideoDownloadStatus.Running) // Prevent flashing after every correction from server.
                return;

            DownloadButton.Text = GetDownloadStatusString(status);
            // The bar is active only while a download runs, and any other status hides it.
            videoDownloadProgressBar.Active = status == RouteVideoDownloadStatus.Running;
            // The button's width must be updated before UpdateWatchButtonLayout, because the watch
            // button is placed from the download button's right edge.
            DownloadButton.SetPreferredWidth();
            lastDownloadVideoStatus = status;
            UpdateWatchButtonLayout();
        }

        public override void UpdateDownloadProgress(float value) {
            // Only moves the bar; the progress text on the button changes on the next
            // UpdateDownloadStatus(Running) call.
            videoDownloadProgressBar.Value = value;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The layout group settings are applied again on every layout pass, not once in
            // Initialize.
            layout.childControlHeight = false;
            layout.spacing = 10;

            routeLengthClimbLayout.childForceExpandWidth = false;
            routeLengthClimbLayout.childControlWidth = false;
            routeLengthClimbLayout.spacing = 24f;

            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height;

            profileImageView.Width = Width;
            // The profile takes the top half of the card; a card 200 high gives a profile 100
            // high.
            profileImageView.Height = Height / 2f;
            profileImageView.Layout(0f, 1f, 0f, 1f, 0f, 0f, 0f, 0f);

            videoDownloadProgressBar.Width = Width;
            videoDownloadProgressBar.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);

            noVideoLabel.TrimSize();
            noVideoLabel.Layout(0f, 0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f);

            routeInfo.Layout(0f, 0f, 0f, 0f, 23f, 40f, 0f, 0f);
            // Subtracting 46 leaves 23 units on each side, matching the 23 offset given to Layout;
            // a 400-wide card gives a 354-wide info block.
            routeInfo.Width = Width - 46f;

            routeVideo.Layout(0f, 1f, 0f, 1f, 23f, 0f, 0f, 18f);
            // The watch button is placed again after routeVideo moves, so it stays next to the
            // download button.
            UpdateWatchButtonLayout();

            routeNameLabel.Height = 31f;

            // These null checks guard layout passes that might run before Initialize has created
            // the labels.
            if (routeLengthClimb != null)
                routeLengthClimb.Height = 15f;
            
            if (routeLengthLabel != null)
                routeLengthLabel.TrimSize();
            
            if (routeClimbLabel != null)
                routeClimbLabel.TrimSize();

        }

        /// <summary>
        /// Keeps the optional watch button 12 units to the right of the download button; a download
        /// button whose right edge is at 140 puts the watch button's left edge at 152.
        /// </summary>
        private void UpdateWatchButtonLayout() {
            if(WatchButton != null)
                WatchButton.Left = DownloadButton.Right + 12f;
        }

        private void OnDownloadButtonClicked () {
            // Acts on the controller's live status, not on lastDownloadVideoStatus. None starts a
            // download, Paused resumes it, and every other status, such as Running, Done or
            // Failed, opens the video manager.
            switch (Controller.GetVideoDownloadStatus()) {
                case RouteVideoDownloadStatus.None:
                    Controller.DownloadVideo();
                    break;
                case RouteVideoDownloadStatus.Paused:
                    Controller.ResumeVideoDownload();
                    break;
                default:
                    Controller.ShowVideoManager();
                    break;
            }
        }

        /// <summary>
        /// Maps a status to button text. Running shows formatted live progress instead of a fixed
        /// string, and a status missing from the switch yields null.
        /// </summary>
        private string GetDownloadStatusString (RouteVideoDownloadStatus status) {
            switch (status) {
                case RouteVideoDownloadStatus.None:
                    return I18n.Dashboard.Get("downloadVideo");
                case RouteVideoDownloadStatus.Running:
                    return FormatDownloadProgress(Controller.GetVideoDownloadProgress());
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPausing");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerPaused");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancelling");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerCancelled");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerFailed");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDownloaded");
                default:
                    return null;
            }
        }
    }
}
