using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Success state shown when the scan connected a power source: a headline, the connected
    /// device's name, a continue button and a button to select devices manually instead.
    /// </summary>
    public class DeviceAutomaticConnectionConnectedView : UIView
    {
        private const float VerticalSpace = 32.0f;

        private UILabel headlineLabel;
        private UILabel messageLabel;
        private UILabel deviceLabel;

        public UIButton ConnectedContinueButton;
        public UIButton SelectManuallyButton;

        public System.Action ConnectedContinueButtonAction { get; set; }
        public System.Action SelectManuallyButtonAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.GetAnalytics().GetElementDisplayEvent(nameof(DeviceAutomaticConnectionConnectedView)).SendAsync();

            headlineLabel = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectConnectedHeadline"), 28);
            headlineLabel.name = nameof(headlineLabel);
            headlineLabel.Font = Fonts.WorkSansBold;
            headlineLabel.TrimSize();

            messageLabel = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectConnectedMessage"), 16);
            messageLabel.name = nameof(messageLabel);
            messageLabel.TrimSize();

            deviceLabel = LabelFactory.Create(transform, "", 16);
            deviceLabel.name = nameof(deviceLabel);
            deviceLabel.Font = Fonts.WorkSansBold;

            // The listeners read the actions at click time, so the owner may assign them after
            // Initialize; a null action makes the click do nothing.
            ConnectedContinueButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("deviceAutoConnectButtonLetsStart"));
            ConnectedContinueButton.name = nameof(ConnectedContinueButton);
            ConnectedContinueButton.OnClick.AddListener(() =>
            {
                ConnectedContinueButtonAction?.Invoke();
            });
            ConnectedContinueButton.GetAnalytics().Init("CongratulationsReadyToRide_LetsStart", $"{nameof(DeviceAutomaticConnectionConnectedView)}_{nameof(ConnectedContinueButton)}");

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform, I18n.Other.Get("deviceAutoConnectButtonSelectManually"), $"{nameof(SelectManuallyButton)}");
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SelectManuallyButton.GetAnalytics().Init("CongratulationsReadyToRide_SelectManually", $"{nameof(DeviceAutomaticConnectionConnectedView)}_{nameof(SelectManuallyButton)}");
        }

        /// <summary>
        /// Shows the connected device's name under the message.
        /// </summary>
        public void SetDevice(string deviceName)
        {
            deviceLabel.Text = I18n.Other.Get("deviceAutoConnectConnectedIndicator") + ": " + deviceName;
            deviceLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The headline's bottom sits just above the vertical midpoint; message, device and
            // button stack below it, each placed from the previous one's Bottom.
            headlineLabel.CenterX = Width * 0.5f;
            headlineLabel.Bottom = Height * 0.5f - VerticalSpace;

            messageLabel.CenterX = headlineLabel.CenterX;
            messageLabel.Top = headlineLabel.Bottom + VerticalSpace * 0.5f;

            deviceLabel.CenterX = headlineLabel.CenterX;
            deviceLabel.Top = messageLabel.Bottom + VerticalSpace * 0.5f;

            ConnectedContinueButton.CenterX = headlineLabel.CenterX;
            ConnectedContinueButton.Top = deviceLabel.Bottom + VerticalSpace;

            // Pinned 72 from the left and bottom edges, as on the connecting view.
            SelectManuallyButton.Left = 72f;
            SelectManuallyButton.Bottom = Height - 72f;
        }
    }
}
