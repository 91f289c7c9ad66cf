/*
 * Base screen for automatic device connection: a full-size background image, a tinted overlay,
 * three state panels (connecting, connected and error) and a close button. Awake attaches the
 * controller that runs the scan, and Initialize builds the children and routes their button
 * actions to that controller. The controller then drives the state through ShowConnectingView,
 * ShowConnectedView and ShowErrorView. Each of these shows one panel, hides the other two, retints
 * the overlay and re-registers the close button's analytics for that state. The methods are
 * virtual so subclasses can react to each state change.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Model;
using UnityEngine;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenBase : BaseScreen
    {
        private const string BackgroundImagePath = "Images/Backgrounds/background_login";

        protected UIRawImage backgroundImage;
        protected UIView overlayView;

        protected UIButton CloseButton;

        protected DeviceAutomaticConnectionConnectedView ConnectedView;
        protected DeviceAutomaticConnectionConnectingView ConnectingView;
        protected DeviceAutomaticConnectionErrorView ErrorView;

        private DeviceAutomaticConnectionScreenController controller;

        protected override void Awake()
        {
            base.Awake();

            // Initialize binds the child panels' actions and the close button to this controller's
            // methods, so it relies on this field being set here.
            controller = AddComponent<DeviceAutomaticConnectionScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.GetAnalytics().GetElementDisplayAnalyticEvent().WithElementType(AnalyticsComponentType.View).SendAsync();

            backgroundImage = Create<UIRawImage>(transform, nameof(backgroundImage));
            backgroundImage.Texture = UnityEngine.Resources.Load<Texture2D>(BackgroundImagePath);

            overlayView = Create<UIView>(transform, nameof(overlayView));

            // All three panels are created once and kept for the screen's life; only their Hidden
            // flags change between states. Every select-manually button leads to the same
            // controller method.
            ConnectingView = Create<DeviceAutomaticConnectionConnectingView>(transform);
            ConnectingView.SelectManuallyButtonAction = controller.SkipSelectManually;

            ConnectedView = Create<DeviceAutomaticConnectionConnectedView>(transform);
            ConnectedView.SelectManuallyButtonAction = controller.SkipSelectManually;
            // In the IsLorvavoApp build the continue button only closes the screen; otherwise it
            // starts the first guided ride.
            ConnectedView.ConnectedContinueButtonAction = () =>
            {
                if (controller.BuildConfig.IsLorvavoApp)
                {
                    Close();
                }
                else
                {
                    controller.StartRide();
                }
            };

            ErrorView = Create<DeviceAutomaticConnectionErrorView>(transform);
            ErrorView.SelectManuallyButtonAction = controller.SkipSelectManually;

            // The close button calls the controller's Close rather than the screen's own, so a
            // running scan is cancelled before the screen closes.
            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = nameof(CloseButton);
            CloseButton.Size = new UnityEngine.Vector2(32f, 32f);
            CloseButton.Image.Size = new UnityEngine.Vector2(19f, 19f);
            CloseButton.Icon = UnityEngine.Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(controller.Close);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The background is scaled to fill Width by Height and then centred. The overlay
            // copies its size and centre, so the tint covers exactly the image.
            UIUtils.SetImageSizeToFill(backgroundImage, Width, Height);
            backgroundImage.Center = Size / 2f;

            overlayView.Size = backgroundImage.Size;
            overlayView.Center = backgroundImage.Center;

            // Each panel spans the whole screen and lays out its own children from that size.
            ConnectingView.Size = Size;
            ConnectedView.Size = Size;
            ErrorView.Size = Size;

            // The close button's centre sits 88 in from the right edge and 88 down from the top.
            CloseButton.Center = new UnityEngine.Vector2(Width - 88f, 88f);
        }

        public virtual void ShowConnectingView()
        {
            // Analytics are re-initialised on every state change, so a close click is reported
            // under the event and view name of the state being shown.
            CloseButton.GetAnalytics().Init("Autoconnecting_ExitScreen", "DeviceAutomaticConnectionScreenConnecting_CloseButton").WithDisplayViewName("connecting");

            overlayView.BackgroundColor = Colors.RealBlack88;
            ConnectingView.Hidden = false;
            ConnectedView.Hidden = true;
            ErrorView.Hidden = true;
        }

        public virtual void ShowConnectedView(string deviceName)
        {
            CloseButton.GetAnalytics().Init("CongratulationsReadyToRide_ExitScreen", "DeviceAutomaticConnectionScreenConnected_CloseButton").WithDisplayViewName("connected");

            overlayView.BackgroundColor = Colors.RealBlack72;
            ConnectingView.Hidden = true;
            ConnectedView.Hidden = false;
            ErrorView.Hidden = true;

            // The connected panel is given the device name each time this state is shown.
            ConnectedView.SetDevice(deviceName);
        }

        public virtual void ShowErrorView()
        {
            CloseButton.GetAnalytics().Init("AutoconnectUnsuccessful_ExitScreen", "DeviceAutomaticConnectionScreenError_CloseButton").WithDisplayViewName("error");

            overlayView.BackgroundColor = Colors.RealBlack88;
            ConnectingView.Hidden = true;
            ConnectedView.Hidden = true;
            ErrorView.Hidden = false;
        }
    }
}
