/*
 * Builds the trial route detail panel, in which a rounded background image holds a height-profile
 * overlay, a three-page carousel of recommended routes for the chosen duration category, category
 * buttons, an optional custom-route card and video download controls. Awake attaches the trial
 * controller and routes its custom-route callback to SetCustomRoute, and Initialize creates every
 * child view. After that, SetDisplayedRoutes picks a category: it loads the route IDs, fills the
 * pages and pushes the visible page's route to the controller, and each later page scroll repeats
 * that last step. Download status changes redraw the download button, with displayStatus caching
 * what was last drawn, and LayoutChildren positions everything.
 */
using UnityEngine;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Dashboard.Enums;
using PeldaRia.Utils.Units;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using PeldaRia.UI.PageView;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.Utils;
using PeldaRia.Configurations;

namespace Sydenor.UI.Common.Route
{
    public class RouteDetailTrialView : RouteDetailViewBase
    {
        // image paths
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string DownloadIconPath = "Images/Icons/Download";
        private const string DoneIconPath = "Images/Icons/Downloaded";
        private const string PauseIconPath = "Images/Icons/Pause";
        private const string FailedIconPath = "Images/Icons/Alert-octagon";
        private const string CancelIconPath = "Images/Icons/Close-circle";
        /// <summary>
        /// The outline sprite becomes the download button's own icon while a download runs, and the
        /// fill sprite is drawn over it by the radial progress bar.
        /// </summary>
        private const string ProgressOutlineIconPath = "Images/Icons/DownloadProgressOutline";
        private const string ProgressFillIconPath = "Images/Icons/DownloadProgressFill";
        private const string ShortRoutesIconPath = "Images/Icons/Duration1530";
        private const string MediumRoutesIconPath = "Images/Icons/Duration3060";
        private const string LongRoutesIconPath = "Images/Icons/Duration60";
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";
        /// <summary>
        /// Sets the page count, the number of page dots and the size of the content and URL arrays;
        /// each trial ID list is read at indexes 0 to 2, so it needs at least this many entries.
        /// </summary>
        private const int TrialCategoryRoutesCount = 3;

        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }
        public UIPageView PageView { get; private set; }
        public UIButton ShortRoutesButton { get; private set; }
        public UIButton MediumRoutesButton { get; private set; }
        public UIButton LongRoutesButton { get; private set; }
        public UIButton MyRouteButton { get; private set; }
        /// <summary>
        /// Invoked after each switch between the recommended pager and the custom-route card; it
        /// may be left null.
        /// </summary>
        public System.Action UpdateNavigation { private get; set; }
        /// <summary>
        /// Yields null if Controller holds another controller type; Awake assigns a
        /// RouteDetailViewTrialController.
        /// </summary>
        public RouteDetailViewTrialController TrialController => Controller as RouteDetailViewTrialController;
        /// <summary>
        /// Holds the category last passed to SetDisplayedRoutes; while it is Custom, page scrolls
        /// are ignored.
        /// </summary>
        public RouteSelectionType SelectedRouteType;

        protected UICachedRawImageView backgroundImageView;
        /// <summary>
        /// Set once in Initialize to the first page's content, and UpdateView writes route data
        /// into it.
        /// </summary>
        protected RouteDetailContent currentRouteInfo;
        protected RouteDetailContent[] allRecommendedRoutes;
        protected int[] recommendedRoutesIDs;
        /// <summary>
        /// Background URL for each page; a slot is written only when its route has a non-null
        /// VideoScreen, so otherwise it keeps its earlier value.
        /// </summary>
        protected string[] recommendedRoutesUrls;
        protected UIRect routeRecords;
        protected UIImageLabel routeRecordLabel;
        protected UILabel routePersonalRecordLabel;
        /// <summary>
        /// Stays unset until UpdateSelectionButton first runs.
        /// </summary>
        protected UIButton currentlySelectedRoutesTypeButton;
        protected UIRect routeVideo;
        protected UIRadialProgressBar videoDownloadProgressBar;
        protected RouteProfileRawImageView profileImageView;
        protected RouteDetailContent customRouteInfo;
        private UILabel noVideoLabel;
        private UIPageControl trackQuickSelectionPageControl;
        /// <summary>
        /// The status last drawn by SetDownloadButtonVisual, starting at the enum's zero value.
        /// </summary>
        private RouteVideoDownloadStatus displayStatus;

        #region Init

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<RouteDetailViewTrialController>();
            // Selections reported by the controller switch this view straight to the custom-route
            // card.
            TrialController.OnCustomRouteSelected = SetCustomRoute;
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, nameof(backgroundImageView));
            // Tints each colour channel of the background to 75 percent.
            backgroundImageView.Color = new Color(0.75f, 0.75f, 0.75f);
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            backgroundImageView.SetCornerRadius(16);
            // Clips the overlays, pager and buttons to the 16-unit rounded corners.
            backgroundImageView.MaskChildren = true;
            
            profileImageView = UIRect.Create<RouteProfileRawImageView>(backgroundImageView.transform);
            profileImageView.BackgroundColor = new Color(0, 0, 0, 0);
            profileImageView.SetCornerRadius(16);
            profileImageView.MaskChildren = true;
            
            PageView = UIRect.Create<UIPageView>(backgroundImageView.transform);
            PageView.SetCornerRadius(16);
            PageView.MaskChildren = true;
            // Each scroll re-selects the route for the new page through OnPageViewScroll.
            PageView.OnValueChanged.AddListener(OnPageViewScroll);

            trackQuickSelectionPageControl = UIRect.Create<UIPageControl>(backgroundImageView.transform);
            trackQuickSelectionPageControl.PageCount = TrialCategoryRoutesCount;
            trackQuickSelectionPageControl.ActiveColor = Colors.Yellow;
            
            routeVideo = UIRect.Create<UIRect>(backgroundImageView.transform);
            routeVideo.Size = new Vector2(245, 44);
            
            ShortRoutesButton = ButtonFactory.CreateWhite(backgroundImageView.transform, I18n.Dashboard.Get("lessThan30min"), Resources.Load<Sprite>(ShortRoutesIconPath), ButtonSize.Small, ButtonStyle.Round);
            ShortRoutesButton.Image.Color = Colors.White;
            ShortRoutesButton.name = nameof(ShortRoutesButton);
            ShortRoutesButton.OnClick.AddListener(() => SetDisplayedRoutes(RouteSelectionType.TrialShort));
            MediumRoutesButton = ButtonFactory.CreateWhite(backgroundImageView.transform, I18n.Dashboard.Get("between30and60min"), Resources.Load<Sprite>(MediumRoutesIconPath), ButtonSize.Small, ButtonStyle.Round);
            MediumRoutesButton.name = nameof(MediumRoutesButton);
            MediumRoutesButton.OnClick.AddListener(() => SetDisplayedRoutes(RouteSelectionType.TrialMedium));
            LongRoutesButton = ButtonFactory.CreateWhite(backgroundImageView.transform, I18n.Dashboard.Get("moreThan60min"), Resources.Load<Sprite>(LongRoutesIconPath), ButtonSize.Small, ButtonStyle.Round);
            LongRoutesButton.name = nameof(LongRoutesButton);
            LongRoutesButton.OnClick.AddListener(() => SetDisplayedRoutes(RouteSelectionType.TrialLong));
            MyRouteButton = ButtonFactory.CreateWhite(backgroundImageView.transform, I18n.Dashboard.Get("myRoute"), null, ButtonSize.Small, ButtonStyle.Round);
            MyRouteButton.name = nameof(MyRouteButton);
            MyRouteButton.OnClick.AddListener(() => SetDisplayedRoutes(RouteSelectionType.Custom));
            // Offered only when the user already has a selected route; SetCustomRoute later forces
            // it on.
            MyRouteButton.Active = TrialController.HasUserSelectedRoute();
            
            DownloadButton = CreateButton(nameof(DownloadButton), routeVideo.transform, I18n.Dashboard.Get("downloadVideo"), DownloadIconPath, OnDownloadButtonClicked, 16);

            noVideoLabel = LabelFactory.Create(routeVideo.transform, 19, FontTypeFace.Proportional);
            noVideoLabel.name = nameof(noVideoLabel);
            noVideoLabel.Color = Colors.White;
            noVideoLabel.Text = I18n.Dashboard.Get("routeDetailNoVideoLabel");
            // No watch button on WebGL or in the Lorvavo build, so WatchButton can stay null and
            // must be null-checked.
            if (BuildConfig.GetInstance().Platform != RuntimePlatform.WebGLPlayer && !BuildConfig.GetInstance().IsLorvavoApp)
            {
                // Built with no click action, so it does nothing unless a listener is added
                // elsewhere.
                WatchButton = CreateWatchButton(nameof(WatchButton), routeVideo.transform);
            }
            
            // setting up prot button
            videoDownloadProgressBar = UIRect.Create<UIRadialProgressBar>(DownloadButton.transform);
            videoDownloadProgressBar.SetGraphics(Resources.Load<Sprite>(ProgressFillIconPath), null, Colors.White, Colors.White);
            videoDownloadProgressBar.Hidden = true;
            
            // Setting up arrow buttons
            PreviousButton = UIRect.Create<UIButton>(backgroundImageView.transform);
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2(24, 48);
            // The 24x48 arrow image sits inside a 36x72 clickable area; the next button reaches
            // the same 36x72 result below.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(PreviousButtonIcon);
            PreviousButton.Image.Color = Colors.White40;
            PreviousButton.CornerRadius = Vector4.one * 10;
            PreviousButton.OnClick.AddListener(PageView.ShowPreviousPage);
            // Starts hidden because the pager opens on page 0.
            PreviousButton.Hidden = true;
            
            NextButton = UIRect.Create<UIButton>(backgroundImageView.transform);
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(24, 48);
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(NextButtonIcon);
            NextButton.Image.Color = Colors.White40;
            NextButton.CornerRadius = Vector4.one * 10;
            NextButton.OnClick.AddListener(PageView.ShowNextPage);
            
            // my route info details
            customRouteInfo = UIRect.Create<RouteDetailContent>(backgroundImageView.transform);
            customRouteInfo.Size = new Vector2(255f, 85f);
            customRouteInfo.Hidden = true;
            
            // recommended routes info details
            allRecommendedRoutes = new RouteDetailContent[TrialCategoryRoutesCount];
            
            for(var i = 0; i < TrialCategoryRoutesCount; i++)
            {
                // Pages start hidden, and UpdateTrialRecommendedRoute unhides a page when it is
                // shown.
                var routeContent = UIRect.Create<RouteDetailContent>(backgroundImageView.transform);
                routeContent.Size = new Vector2(255f, 85f);
                routeContent.Hidden = true;
                allRecommendedRoutes[i] = routeContent;
                
                PageView.AddPage(routeContent);
            }
            recommendedRoutesUrls = new string[TrialCategoryRoutesCount];
            
            // refs
            currentRouteInfo = allRecommendedRoutes[0];
            // The first page is made visible straight away because the pager opens on it.
            currentRouteInfo.Hidden = false;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(backgroundImageView);

            // Clicking asks the controller to change route, and does nothing if Controller is
            // null.
            SelectRouteButton = CreateSelectRouteButton(nameof(SelectRouteButton), transform, I18n.Dashboard.Get("allRoutes"));
        }

        /// <summary>
        /// For Custom, the method shows the controller's selected route and returns before any
        /// pager work; for other categories it swaps the ID list, highlights the button, resets to
        /// page 0, fills all pages and pushes the page-0 route to the controller.
        /// </summary>
        public void SetDisplayedRoutes(RouteSelectionType selectedRouteDuration)
        {
            SelectedRouteType = selectedRouteDuration;
            
            switch(selectedRouteDuration)
            {
                case RouteSelectionType.TrialShort:
                    recommendedRoutesIDs = DefaultRoute.TrialRoutesShort;
                    UpdateSelectionButton(ShortRoutesButton);
                    break;
                case RouteSelectionType.TrialMedium:
                    recommendedRoutesIDs = DefaultRoute.TrialRoutesMedium;
                    UpdateSelectionButton(MediumRoutesButton);
                    break;
                case RouteSelectionType.TrialLong:
                    recommendedRoutesIDs = DefaultRoute.TrialRoutesLong;
                    UpdateSelectionButton(LongRoutesButton);
                    break;
                case RouteSelectionType.Custom:
                    // Relies on the controller having a user-selected route, because its Id and
                    // fields are read directly.
                    RouteInfoData selectedRoute = TrialController.GetSelectedRoute();
                    TrialController.SetRoute(selectedRoute.Id);
                    SetCustomRoute(selectedRoute);
                    return;
            }
            
            // Must come before SetTrialRecommendedRoute, which reads CurrentPage to choose the
            // route.
            PageView.ShowPage(0);
            // Fills recommendedRoutesUrls before UpdateTrialRecommendedRoute reads the current
            // page's URL.
            SetRecommendedRoutesContent();
            SetTrialRecommendedRoute();
        }
        
        #endregion Init

        #region Update Info
        /// <summary>
        /// With a null VideoScreen the placeholder texture is shown; exactly one of the download
        /// button and the no-video label is active.
        /// </summary>
        public override void UpdateView(RouteInfoData route, UnitSystem unitSystem)
        {
            // property updates
            if (route.VideoScreen != null)
            {
                backgroundImageView.Url = route.VideoScreen;
            }
            else
            {
                backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            }

            currentRouteInfo.SetRouteData(route.Name, route.Length, route.Upclimb, unitSystem);
            DownloadButton.Active = route.HasVideo;
            noVideoLabel.Active = !route.HasVideo;

            SetRouteProfile(route);
        }

        /// <summary>
        /// A null route is ignored; otherwise the layout is flagged dirty so that widths are
        /// measured again.
        /// </summary>
        public override void UpdateView(RouteDetailData route, UnitSystem unitSystem)
        {
            if (route == null)
            {
                return;
            }

            UpdateView(route.RouteInfo, unitSystem);
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Only the profile and its progress are refreshed, from the controller's current info
        /// data.
        /// </summary>
        public override void RefreshView()
        {
            SetRouteProfile(Controller.InfoData());
        }
        
        public override void UpdateDownloadStatus(RouteVideoDownloadStatus status)
        {
            SetDownloadButtonVisual(status);
            // The radial bar is visible only in the Running state.
            videoDownloadProgressBar.Active = status == RouteVideoDownloadStatus.Running;
        }
        
        public override void UpdateDownloadProgress(float value)
        {
            videoDownloadProgressBar.Value = value;
        }
        
        /// <summary>
        /// Turns the page into a route: page 1 in TrialMedium sets
        /// DefaultRoute.TrialRoutesMedium[1] on the controller.
        /// </summary>
        private void SetTrialRecommendedRoute()
        {
            var currentPage = PageView.CurrentPage;
            TrialController.SetRoute(recommendedRoutesIDs[currentPage]);
            UpdateTrialRecommendedRoute(currentPage);
        }

        /// <summary>
        /// Shows the custom-route card and hides the pager, the arrows and the page dots.
        /// </summary>
        private void SetCustomRoute(RouteInfoData selectedRoute)
        {
            customRouteInfo.SetRouteData(selectedRoute.Name, selectedRoute.Length, selectedRoute.Upclimb, TrialController.GetUnitSystem());
            SetRouteProfile(selectedRoute);
            MyRouteButton.Active = true;
            backgroundImageView.Url = selectedRoute.VideoScreen;

            UpdateSelectionButton(MyRouteButton);
            
            NextButton.Hidden = true;
            PreviousButton.Hidden = true;
            trackQuickSelectionPageControl.Hidden = true;
            customRouteInfo.Active = true;
            PageView.Hidden = true;
            
            UpdateNavigation?.Invoke();
        }

        /// <summary>
        /// Shows the pager for the given page and moves the dot and background to it.
        /// </summary>
        private void UpdateTrialRecommendedRoute(int currentPage)
        {
            trackQuickSelectionPageControl.Hidden = false;
            trackQuickSelectionPageControl.CurrentPage = currentPage;
            allRecommendedRoutes[currentPage].Hidden = false;
            backgroundImageView.Url = recommendedRoutesUrls[currentPage];
            
            // For example, page 0 hides only the previous arrow, page 2 hides only the next arrow,
            // and page 1 shows both.
            NextButton.Hidden = currentPage == TrialCategoryRoutesCount -1;
            PreviousButton.Hidden = currentPage == 0;
            
            customRouteInfo.Hidden = true;
            PageView.Active = true;
            
            UpdateNavigation?.Invoke();
        }
        
        /// <summary>
        /// Method used to load routes content => route names
        /// and route details => length and upclimb
        /// </summary>
        private void SetRecommendedRoutesContent()
        {
            // A route that GetRoute does not find leaves that page's text and URL as they were.
            for (var i = 0; i < TrialCategoryRoutesCount; i++)
            {
                // A local variable, separate from the currentRouteInfo field.
                var currentRouteInfo = TrialController.GetRoute(recommendedRoutesIDs[i]);
                if (currentRouteInfo != null)
                {
                    allRecommendedRoutes[i].SetRouteData(currentRouteInfo.Name, currentRouteInfo.Length, currentRouteInfo.Upclimb, TrialController.GetUnitSystem());

                    if (currentRouteInfo.VideoScreen != null)
                    {
                        recommendedRoutesUrls[i] = currentRouteInfo.VideoScreen;
                    }
                }
            }
        }
        #endregion Update Info

        #region Helper Methods

        /// <summary>
        /// Switches the highlight: the old button goes back to white and the new one turns Jonquil.
        /// </summary>
        private void UpdateSelectionButton(UIButton button)
        {
            if (currentlySelectedRoutesTypeButton)
            {
                currentlySelectedRoutesTypeButton.ImageComponent.color = Colors.White;
            }

            currentlySelectedRoutesTypeButton = button;
            
            currentlySelectedRoutesTypeButton.ImageComponent.color =Colors.Workouts.Jonquil;
        }
        
        #endregion Helper Methods
        
        #region Listeners
        
        /// <summary>
        /// The scroll position is unused; only the resulting CurrentPage matters.
        /// </summary>
        private void OnPageViewScroll(Vector2 _)
        {
            if (RouteSelectionType.Custom != SelectedRouteType)
            {
                SetTrialRecommendedRoute();
            }
        }
        
        /// <summary>
        /// None starts a download and Paused resumes it; any other status, such as Running, Failed
        /// or Done, opens the video manager.
        /// </summary>
        private void OnDownloadButtonClicked()
        {
            switch (Controller.GetVideoDownloadStatus())
            {
            case RouteVideoDownloadStatus.None: Controller.DownloadVideo(); break;
            case RouteVideoDownloadStatus.Paused: Controller.ResumeVideoDownload(); break;
            default: Controller.ShowVideoManager(); break;
            }
        }
        #endregion Listeners

        #region Backend Calls

        private void SetDownloadButtonVisual(RouteVideoDownloadStatus status)
        {
            // An unchanged status is not redrawn, except Running, which redraws so that the byte
            // counts stay current.
            if (displayStatus == status && status != RouteVideoDownloadStatus.Running)
            {
                return;
            }

            RouteVideoDownloadProgress progress;
            switch (status)
            {
            case RouteVideoDownloadStatus.None:
                DownloadButton.Label.Text = I18n.Dashboard.Get("downloadVideo");
                DownloadButton.Icon = Resources.Load<Sprite>(DownloadIconPath);
                break;
            case RouteVideoDownloadStatus.Running:
                progress = Controller.GetVideoDownloadProgress();
                DownloadButton.Label.Text = FormatDownloadProgress(progress);
                if (displayStatus != status)
                {
                    // this is in order to avoid resetting the progress bar
                    DownloadButton.Icon = Resources.Load<Sprite>(ProgressOutlineIconPath);                    
                }
                break;
            case RouteVideoDownloadStatus.Pausing:
                DownloadButton.Label.Text = I18n.Other.Get("videoManagerPausing");
                DownloadButton.Icon = Resources.Load<Sprite>(PauseIconPath);
                break;
            case RouteVideoDownloadStatus.Paused:
                progress = Controller.GetVideoDownloadProgress();
                // Produces the paused text, a space, then the downloaded and total sizes joined by
                // " / ".
                DownloadButton.Label.Text = I18n.Other.Get("videoManagerPaused") + " " + FormatDownloadProgress(progress);
                DownloadButton.Icon = Resources.Load<Sprite>(PauseIconPath);
                break;
            case RouteVideoDownloadStatus.Cancelling:
                DownloadButton.Label.Text = I18n.Other.Get("videoManagerCancelling");
                DownloadButton.Icon = Resources.Load<Sprite>(CancelIconPath);
                break;
            case RouteVideoDownloadStatus.Cancelled:
                DownloadButton.Label.Text = I18n.Other.Get("videoManagerCancelled");
                DownloadButton.Icon = Resources.Load<Sprite>(CancelIconPath);
                break;
            case RouteVideoDownloadStatus.Failed:
                DownloadButton.Label.Text = I18n.Other.Get("videoManagerFailed");
                DownloadButton.Icon = Resources.Load<Sprite>(FailedIconPath);
                break;
            case RouteVideoDownloadStatus.Done:
                DownloadButton.Label.Text = I18n.Other.Get("videoManagerDownloaded");
                DownloadButton.Icon = Resources.Load<Sprite>(DoneIconPath);
                break;
            }

            DownloadButton.SetPreferredWidth();
            // Overrides the preferred width with the label width plus 40 units for the icon and
            // padding.
            DownloadButton.Width = DownloadButton.Label.Width + 40;
            displayStatus = status;
            NeedsLayoutChildren = true;
        }
        #endregion Backend Calls

        #region Layout
        /// <summary>
        /// The background is 54 units shorter than the view; the category buttons run left to right
        /// with 8-unit gaps, and the pager and custom card share one rectangle.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height - 54f;

            // Trial Routes buttons
            ShortRoutesButton.Left = MyRouteButton.Hidden ? 69.5f : 27;
            ShortRoutesButton.Top = 24f;
            ShortRoutesButton.Width = ShortRoutesButton.Label.Width + 40f;

            MediumRoutesButton.Left = 8f + ShortRoutesButton.Right;
            MediumRoutesButton.Top = ShortRoutesButton.Top;
            MediumRoutesButton.Width = MediumRoutesButton.Label.Width + 40f;

            LongRoutesButton.Left = 8f + MediumRoutesButton.Right;
            LongRoutesButton.Top = ShortRoutesButton.Top;
            LongRoutesButton.Width = LongRoutesButton.Label.Width + 40f;
            
            MyRouteButton.Left = 8f + LongRoutesButton.Right;
            MyRouteButton.Top = ShortRoutesButton.Top;
            // Gets only 24 units of padding because this button was created without an icon.
            MyRouteButton.Width = MyRouteButton.Label.Width + 24f;
            
            // video area
            DownloadButton.Width = DownloadButton.Label.Width + 40f;
            noVideoLabel.TrimSize();
            // Sits to the right of the download button when that button is active, or takes its
            // place when it is not.
            noVideoLabel.Left = DownloadButton.Active ? DownloadButton.Right + 10f : DownloadButton.Left;
            noVideoLabel.Top = DownloadButton.Top;
            if (WatchButton != null)
            {
                // Only laid out when the watch button exists, which depends on the platform check
                // in Initialize.
                WatchButton.Left = DownloadButton.Right + 16;
            }
            
            // profile image
            profileImageView.Width = Width;
            // Fills the lower half of the background.
            profileImageView.Height = backgroundImageView.Height / 2;
            profileImageView.Bottom = backgroundImageView.Height;
            
            // The 54-unit margin on each side holds the arrows, each 36 wide placed 10 from the
            // edge (10 + 36 = 46).
            PageView.Width = Width - 108;
            PageView.Height = 85f;
            PageView.Layout(0, 0, 0, 0, 54, 25f + ShortRoutesButton.Bottom, 0f, 0f);
            
            // Matches the pager's rectangle so that the two swap in place.
            customRouteInfo.Width = Width - 108;
            customRouteInfo.Height = 85f;
            customRouteInfo.Layout(0, 0, 0, 0, 54, 25f + ShortRoutesButton.Bottom, 0f, 0f);
            
            trackQuickSelectionPageControl.Width = Width;
            trackQuickSelectionPageControl.Height = 8;
            trackQuickSelectionPageControl.Layout(
                0.5f, 1f,
                0.5f, 1f,
                0, 0,
                0, 10);
            
            PreviousButton.Left = 10;
            NextButton.Right = Width - 10;
            // Both arrows are centred vertically on the background.
            PreviousButton.CenterY = NextButton.CenterY = backgroundImageView.CenterY;
            
            // setting up prot button
            videoDownloadProgressBar.Size = DownloadButton.Image.Size;
            videoDownloadProgressBar.Top = DownloadButton.Image.Top;
            videoDownloadProgressBar.Right = DownloadButton.Image.Right;
            
            routeVideo.Layout(0f, 1f, 0f, 1f, 54, 0, 0, 18f);
            SelectRouteButton.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 0);
        }
        #endregion Layout
        
        /// <summary>
        /// Used by UpdateView, RefreshView and SetCustomRoute; logs which inputs are null, then
        /// sets the profile image and the controller-computed progress.
        /// </summary>
        protected void SetRouteProfile(RouteInfoData route)
        {
            log.Info("SetRouteProfile variables null check: [route:" + (route == null ? "NULL" : "OK")
                + ",profileImageView:" + (profileImageView == null ? "NULL" : "OK")
                + ",Controller:" + (Controller == null ? "NULL" : "OK") + "]");
            profileImageView.Url = route.Profile;
            profileImageView.Progress = Controller.GetRouteProgress(route);
        }
    }
}
