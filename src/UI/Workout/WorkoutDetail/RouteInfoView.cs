/*
 * Shows one route as a card: its video thumbnail on the right, and to its left the route's name,
 * distance, climb, country flag and a video download button. Initialize builds and styles every
 * child once. SetRoute fills them and requests a layout. LayoutChildren then positions everything
 * relative to the video image, and SetPrefferedSize sums the same gaps to size the card. The
 * RouteInfoViewController added in Awake polls the download state and feeds it back through
 * SetDownloadStatus and SetDownloadProgress. Button clicks are sent back to the controller
 * according to the current download status.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Route.Info;
using Sydenor.Utils;
using Sydenor.Backend.Route;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Video;
using Sydenor.UI.Dashboard.RouteDetail;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class RouteInfoView : UIRect
    {
        private const string LengthIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string ClimbIconPath = "Images/Workouts/Icons/icon-elevation";
        private const string DownloadIconPath = "Images/Workouts/Icons/icon-video-download";
        private const string DownloadingOutlineIconPath = "Images/Workouts/Icons/icon-video-downloading-outline";
        private const string PauseIconPath = "Images/Workouts/Icons/icon-video-pause";
        private const string DownloadedIconPath = "Images/Workouts/Icons/icon-video-downloaded";

        /// <summary>
        /// Longest width allowed for the route name; LayoutChildren trims longer names to this
        /// width.
        /// </summary>
        private const int MaxRouteNameLabelWidth = 350;
        /// <summary>
        /// Equal to the video image height, so the thumbnail fills the card vertically.
        /// </summary>
        private const int ViewHeight = 112;
        /// <summary>
        /// Side length shared by the progress overlay image and the sprite built for it.
        /// </summary>
        private const int DownloadIconSize = 16;

        private UILabel routeTitleLabel;
        private UILabel routeNameLabel;

        private UIImageLabel routeLengthLabel;
        private UILabel routeLengthUnitLabel;

        private UIImageLabel routeElevationLabel;
        private UILabel routeElevationUnitLabel;

        private CountryFlagImage flagImage;

        private UICachedRawImageView videoImage;

        public UIButton DownloadButton { get; private set; }
        private UIImage downloadProgressImage;

        public RouteInfoViewController Controller { get; private set; }

        /// <summary>
        /// Null until the first SetDownloadStatus call, so the first status always rebuilds the
        /// button. After that, a repeated status (the controller reports one every half second) is
        /// ignored.
        /// </summary>
        private RouteVideoDownloadStatus? lastDownloadStatus = null;

        protected override void Awake()
        {
            base.Awake();

            // The controller finds this view with GetComponent in its own Awake, so both must sit
            // on the same GameObject.
            Controller = AddComponent<RouteInfoViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Title
            routeTitleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            routeTitleLabel.name = "routeTitleLabel";

            routeTitleLabel.Color = Colors.Workouts.Light;

            // Name
            routeNameLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            routeNameLabel.name = "routeNameLabel";

            routeNameLabel.Alignment = TextAnchor.MiddleRight;
            routeNameLabel.Color = Colors.Workouts.White;

            // Video image
            videoImage = Create<UICachedRawImageView>(transform, "videoImage");
            videoImage.Color = Colors.Workouts.Surface;
            videoImage.Size = new Vector2(220, 112);
            videoImage.SetCornerRadius(16);
            videoImage.MaskChildren = true;
            // The image keeps the surface placeholder tint until a texture arrives. A white tint
            // then shows the texture in its own colors.
            videoImage.Loaded = delegate () {
                videoImage.Color = Color.white;
            };


            // Lenght stuff
            routeLengthLabel = ImageLabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            routeLengthLabel.name = "routeLengthLabel";

            routeLengthLabel.Space = 8;
            routeLengthLabel.Image.Sprite = Resources.Load<Sprite>(LengthIconPath);
            routeLengthLabel.Image.Size = new Vector2(16, 16);
            routeLengthLabel.Image.Color = Colors.Workouts.Light;

            routeLengthLabel.Label.Color = Colors.Workouts.White;

            routeLengthUnitLabel = LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto400);
            routeLengthUnitLabel.name = "routeLengthUnitLabel";

            routeLengthUnitLabel.Color = Colors.Workouts.White;

            // Height stuff
            routeElevationLabel = ImageLabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            routeElevationLabel.name = "routeElevationLabel";

            routeElevationLabel.Space = 8;
            routeElevationLabel.Image.Sprite = Resources.Load<Sprite>(ClimbIconPath);
            routeElevationLabel.Image.Size = new Vector2(16, 16);
            routeElevationLabel.Image.Color = Colors.Workouts.Light;

            routeElevationLabel.Label.Color = Colors.Workouts.White;

            routeElevationUnitLabel = LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto400);
            routeElevationUnitLabel.name = "routeElevationUnitLabel";

            routeElevationUnitLabel.Color = Colors.Workouts.White;

            // Flag
            flagImage = Create<CountryFlagImage>(transform);
            flagImage.name = "flagImage";

            flagImage.Color = Colors.Workouts.Surface;
            flagImage.Size = new Vector2(24, 16);

            // Button
            DownloadButton = Create<UIButton>(transform);
            DownloadButton.name = "DownloadButton";

            DownloadButton.SetCornerRadius(4);
            DownloadButton.MinWidth = 44;
            DownloadButton.Height = 36;
            DownloadButton.BackgroundColor = Colors.Clear;

            DownloadButton.Label.Font = Fonts.Workouts.Roboto700;
            DownloadButton.Label.FontSize = 14;

            DownloadButton.Image.Size = new Vector2(16, 16);

            DownloadButton.LeftInset = 0;
            DownloadButton.RightInset = 0;

            DownloadButton.Space = 8;

            DownloadButton.OnClick.AddListener(OnDownloadButtonClicked);

            DownloadButton.AddComponent<MouseOverPointer>();

            // A child of the button, laid over the button's icon in UpdateDownloadButton. As a
            // radial fill starting at the top and running clockwise, it sweeps a full circle as
            // SetDownloadProgress moves FillAmount from 0 to 1.
            downloadProgressImage = Create<UIImage>(DownloadButton.transform);
            downloadProgressImage.name = "downloadProgressImage";

            downloadProgressImage.Size = new Vector2(DownloadIconSize, DownloadIconSize);
            downloadProgressImage.Color = Colors.Workouts.Jonquil;
            downloadProgressImage.Sprite = CreateDownloadingFillIconSprite();

            downloadProgressImage.ImageType = UnityEngine.UI.Image.Type.Filled;
            downloadProgressImage.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            downloadProgressImage.FillOrigin = (int)Image.Origin360.Top;
            downloadProgressImage.FillClockwise = true;
        }

        public void SetRoute(RouteInfoData route, UnitSystem unitSystem, bool isSelectedRoute)
        {
            // If the image for this URL is already loaded, it is tinted white at once. Otherwise
            // the previous route's texture is cleared, and the placeholder tint stays until the
            // Loaded callback from Initialize runs.
            videoImage.Url = route.VideoScreen;
            if (videoImage.IsLoaded)
            {
                videoImage.Color = Color.white;
            }
            else
            {
                videoImage.Texture = null;
                videoImage.Color = Colors.Workouts.Surface;
            }

            routeNameLabel.Text = route.Name;

            // Index 0 holds the number and index 1 the unit, so each can use its own font size.
            var length = Units.FormatDistanceParts(route.Length, unitSystem);
            routeLengthLabel.Text = length[0];
            routeLengthUnitLabel.Text = length[1];

            var height = Units.FormatClimbParts(route.Upclimb, unitSystem);
            routeElevationLabel.Text = height[0];
            routeElevationUnitLabel.Text = height[1];

            flagImage.CountryCode = route.CountryCode;
            flagImage.Color = Color.white;

            if(isSelectedRoute)
            {
                // The title reads "selected" or "recommended" depending on the caller's flag.
                routeTitleLabel.Text = I18n.Workout.Get("selectedRoute");
            }
            else
            {
                routeTitleLabel.Text = I18n.Workout.Get("recommendedRoute");
            }

            // New texts change the label widths, so the children must be laid out again.
            NeedsLayoutChildren = true;
        }

        public void SetDownloadStatus(RouteVideoDownloadStatus status)
        {
            // Skipping an unchanged status avoids reloading icon sprites and resizing the button
            // on every poll.
            if (lastDownloadStatus.HasValue && status == lastDownloadStatus.Value)
            {
                return;
            }

            lastDownloadStatus = status;

            UpdateDownloadButton(status);
            // UpdateDownloadButton may change the button's width. Because the button is placed by
            // its right edge, it has to be positioned again.
            LayoutDownloadButton();
        }

        public void SetDownloadProgress(float value)
        {
            downloadProgressImage.FillAmount = value;
        }

        /// <summary>
        /// Computes the card width from the same gaps LayoutChildren uses: 16 between groups and 2
        /// between a value and its unit. The widest of this row or the name, plus a 24 gap and the
        /// video width, gives the total. Label widths are those left by the last TrimSize calls.
        /// Example: button 100, length 40+20, climb 30+15 and flag 24 give 281. With a name of 350,
        /// the width is 350+24+220 = 594. The title label is not counted.
        /// </summary>
        public void SetPrefferedSize()
        {
            float width = DownloadButton.Width +
                16 +
                routeLengthLabel.Width +
                2 +
                routeLengthUnitLabel.Width +
                16 +
                routeElevationLabel.Width +
                2 +
                routeElevationUnitLabel.Width +
                16 +
                flagImage.Width;
            width = Mathf.Max(routeNameLabel.Width, width) +
                24 +
                videoImage.Width;
            Size = new Vector2(width, ViewHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The video image is placed first because every other child is positioned from its
            // left edge or its vertical center, directly or through a chain.
            videoImage.Layout(1, 0.5f, 1, 0.5f, 0, 0, 0, 0);

            // Route name label
            routeNameLabel.TrimSize();
            // TrimSize is first called without a limit to measure the full text, then with the cap
            // only when the name is too wide.
            if (routeNameLabel.Width > MaxRouteNameLabelWidth)
            {
                routeNameLabel.TrimSize(MaxRouteNameLabelWidth);
            }
            // The name sits 24 left of the video and is centered on it vertically. The title is
            // placed 8 above the name and the flag 8 below, all sharing the name's right edge.
            routeNameLabel.CenterY = videoImage.CenterY;
            routeNameLabel.Right = videoImage.Left - 24;

            routeTitleLabel.TrimSize();
            routeTitleLabel.Right = routeNameLabel.Right;
            routeTitleLabel.Bottom = routeNameLabel.Top - 8;

            flagImage.Top = routeNameLabel.Bottom + 8;
            flagImage.Right = routeNameLabel.Right;

            // Height stuff
            routeElevationUnitLabel.TrimSize();
            // The row is built right to left from the flag: climb unit, climb value, length unit,
            // length value, then the button. Aligning bottom edges keeps the 12-pt units level
            // with the 14-pt values.
            routeElevationUnitLabel.Bottom = flagImage.Bottom;
            routeElevationUnitLabel.Right = flagImage.Left - 16;

            routeElevationLabel.TrimSize();
            routeElevationLabel.Bottom = routeElevationUnitLabel.Bottom;
            routeElevationLabel.Right = routeElevationUnitLabel.Left - 2;

            // Length stuff
            routeLengthUnitLabel.TrimSize();
            routeLengthUnitLabel.Bottom = routeElevationLabel.Bottom;
            routeLengthUnitLabel.Right = routeElevationLabel.Left - 16;

            routeLengthLabel.TrimSize();
            routeLengthLabel.Right = routeLengthUnitLabel.Left - 2;
            routeLengthLabel.Bottom = routeLengthUnitLabel.Bottom;

            // The button comes last because its position depends on the length label's left edge.
            LayoutDownloadButton();
        }

        private void LayoutDownloadButton()
        {
            DownloadButton.Right = routeLengthLabel.Left - 16;
            // The 36-high button is centered on the flag rather than bottom-aligned like the
            // labels.
            DownloadButton.CenterY = flagImage.CenterY;
        }

        private void UpdateDownloadButton(RouteVideoDownloadStatus status)
        {
            DownloadButton.Text = GetDownloadStatusString(status);
            DownloadButton.Label.Color = GetDownloadButtonTextColor(status);
            DownloadButton.Icon = GetDownloadStatusIcon(status);
            // For statuses without an icon (cancelling, cancelled, failed and unknown ones), the
            // image is hidden so it takes no space.
            DownloadButton.Image.Hidden = DownloadButton.Icon == null;
            DownloadButton.SetPreferredWidth();
            // The button is laid out here so its Image has its final position before the progress
            // overlay is centered on it.
            DownloadButton.LayoutChildrenIfNeeded();

            // The progress overlay appears only while the download is running. It sits over the
            // outline icon used for that state.
            downloadProgressImage.Hidden = (status != RouteVideoDownloadStatus.Running);
            downloadProgressImage.Center = DownloadButton.Image.Center;
        }

        private void OnDownloadButtonClicked()
        {
            // Asks the controller for a fresh status instead of using lastDownloadStatus. None
            // starts a download and Paused resumes. Every other status opens the video manager
            // screen.
            var videoDownloadStatus = Controller.GetVideoDownloadStatus();

            switch (videoDownloadStatus)
            {
                case RouteVideoDownloadStatus.None: Controller.DownloadVideo(); break;
                case RouteVideoDownloadStatus.Paused: Controller.ResumeVideoDownload(); break;
                default: Controller.ShowVideoManager(); break;
            }
        }

        /// <summary>
        /// Pausing and Paused share the pause icon.
        /// </summary>
        private static Sprite GetDownloadStatusIcon(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return Resources.Load<Sprite>(DownloadIconPath);

                case RouteVideoDownloadStatus.Running:
                    return Resources.Load<Sprite>(DownloadingOutlineIconPath);

                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Paused:
                    return Resources.Load<Sprite>(PauseIconPath);

                case RouteVideoDownloadStatus.Cancelling:
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                    return null;

                case RouteVideoDownloadStatus.Done:
                    return Resources.Load<Sprite>(DownloadedIconPath);

                default: return null;
            }
        }

        private static string GetDownloadStatusString(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None: return I18n.Other.Get("videoManagerDownload");
                case RouteVideoDownloadStatus.Running: return I18n.Other.Get("videoManagerDownloading");
                case RouteVideoDownloadStatus.Pausing: return I18n.Other.Get("videoManagerPausing");
                case RouteVideoDownloadStatus.Paused: return I18n.Other.Get("videoManagerPaused");
                case RouteVideoDownloadStatus.Cancelling: return I18n.Other.Get("videoManagerCancelling");
                case RouteVideoDownloadStatus.Cancelled: return I18n.Other.Get("videoManagerCancelled");
                case RouteVideoDownloadStatus.Failed: return I18n.Other.Get("videoManagerFailed");
                case RouteVideoDownloadStatus.Done: return I18n.Other.Get("videoManagerDownloaded");
                default: return null;
            }
        }

        /// <summary>
        /// Idle and in-progress states share one color. Cancellation, failure and completion each
        /// get their own color.
        /// </summary>
        private static Color GetDownloadButtonTextColor(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Paused:
                    return Colors.Workouts.Jonquil;

                case RouteVideoDownloadStatus.Cancelling:
                case RouteVideoDownloadStatus.Cancelled:
                    return Colors.Workouts.Pumpkin;

                case RouteVideoDownloadStatus.Failed:
                    return Colors.Workouts.ImperialRed;

                case RouteVideoDownloadStatus.Done:
                    return Colors.Workouts.Malachite;

                default: return Colors.Workouts.Jonquil;
            }
        }

        private Sprite CreateDownloadingFillIconSprite()
    	{
            return PeldaRia.Utils.UIUtils.CreateSprite(DownloadIconSize, DownloadIconSize, Vector4.one * 8);
        }
    }
}
