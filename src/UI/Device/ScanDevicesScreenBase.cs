/*
 * Builds the scan screen's fixed layout and leaves every decision to a
 * ScanDevicesScreenController, which is added in Awake and serves as the list's data source, its
 * selection handler and the continue handler. CreateScreen picks the platform subclass, which
 * supplies the card through CreateSelectedDeviceView and can add the help and chat buttons, and
 * then passes the source type to the controller. LayoutChildren stacks the title across the top,
 * places the list at a fixed width on the left, lets the card fill the rest and puts the continue
 * button under the card's right edge.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.PlatformSpecific;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Scan screen of one source type: the devices found on the left, the chosen one's card on the
    /// right and a continue button that pairs it; the platform screens add the support buttons.
    /// Its ScanDevicesScreenController runs the scan.
    /// </summary>
    public abstract class ScanDevicesScreenBase : ScreenWithBackground
    {
        private const string HelpUrl = "https://help.example/get-started";
        private const int TitleHeight = 99;
        /// <summary>
        /// Fixed width of the found-devices list; LayoutChildren gives the remaining width, less
        /// the margins, to the selected-device card.
        /// </summary>
        private const int ListWidth = 400;

        protected UIButton continueButton;
        protected UIButton helpButton;
        protected UIButton chatButton;

        private DialogsView dialogsView;

        public DevicesTitleView TitleView { get; private set; }

        public UIListView ScannedDevicesListView { get; private set; }

        public SelectedDeviceViewBase SelectedDeviceView { get; private set; }

        public ScanDevicesScreenController Controller { get; private set; }

        public abstract SelectedDeviceViewBase CreateSelectedDeviceView();

        /// <summary>
        /// Picks a platform variant for the scan of the given source type.
        /// </summary>
        public static ScanDevicesScreenBase CreateScreen(DeviceSourceType sourceType)
        {
            // Controller exists from Awake and SelectedDeviceView from Initialize, and
            // SetSourceType reaches through both, so the type can be set only once the screen has
            // been created.
            var screen = CreateScreen<ScanDevicesScreenBase, ScanDevicesScreenDesktop, ScanDevicesScreenMobile, ScanDevicesScreenTvOS>();
            screen.Controller.SetSourceType(sourceType);
            return screen;
        }

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake because Initialize binds the list's data source, its selection and
            // the continue button to this controller.
            Controller = AddComponent<ScanDevicesScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            TitleView = UIRect.Create<DevicesTitleView>(transform, nameof(TitleView));
            TitleView.SetTitle(I18n.Settings.Get("devicesScanScreenTitle"));
            TitleView.CloseButtonAction = Close;
            TitleView.Height = TitleHeight;

            ScannedDevicesListView = UIRect.Create<UIListView>(transform, nameof(ScannedDevicesListView));
            ListViewFactory.SetStyle(ScannedDevicesListView);
            ScannedDevicesListView.DataSource = Controller;
            ScannedDevicesListView.OnItemSelected.AddListener(Controller.ItemSelected);

            SelectedDeviceView = CreateSelectedDeviceView();
            SelectedDeviceView.name = nameof(SelectedDeviceView);

            // Clickable when created; the controller's Start turns it off until a picked device
            // can be created.
            continueButton = ButtonFactory.CreateGreen(transform, I18n.Settings.Get("devicesConnectButton"));
            continueButton.name = nameof(continueButton);
            continueButton.OnClick.AddListener(Controller.Continue);

            dialogsView = UIRect.Create<DialogsView>(transform, nameof(dialogsView));
        }

        /// <summary>
        /// The help button opens the help page; the chat button opens the support chat.
        /// </summary>
        protected void CreateSupportButtons()
        {
            // Only the platform screens call this, and LayoutChildren here places neither button,
            // so the caller must also position them.
            helpButton = ButtonFactory.CreateWhite25(transform, I18n.Settings.Get("helpButton"));
            helpButton.name = nameof(helpButton);
            helpButton.OnClick.AddListener(() => UIUtils.NavigateUrlOrShowDialog(HelpUrl, dialogsView));

            chatButton = ButtonFactory.CreateWhite25(transform, I18n.Settings.Get("chatNowButton"));
            chatButton.name = nameof(chatButton);
            chatButton.OnClick.AddListener(() => gameObject.AddComponent<ZendeskController>());
        }

        public void SetContinueEnabled(bool enabled)
        {
            // continueButton is made in Initialize, so this works only after it has run.
            continueButton.Interactable = enabled;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleView.Width = Width;

            // The list sits under the title and leaves 140 below it; on a 720-high screen it is
            // 720 - 99 - 140 = 481 high, spanning 99 to 580.
            ScannedDevicesListView.Size = new Vector2(ListWidth, Height - TitleView.Height - 140);
            ScannedDevicesListView.Left = 52;
            ScannedDevicesListView.Top = TitleView.Height;

            // The card takes the width right of the list with a 52 margin on each side; on a
            // 1280-wide screen the list ends at 452, so the card starts at 504 and is 1280 - 452 -
            // 104 = 724 wide, ending 52 from the edge.
            SelectedDeviceView.Size = new Vector2(Width - ScannedDevicesListView.Right - 104, ScannedDevicesListView.Height);
            SelectedDeviceView.Left = ScannedDevicesListView.Right + 52;
            SelectedDeviceView.Top = TitleView.Height;

            continueButton.Right = Width - 52;
            // Aligned with the card's right edge and placed 32 below the list, at 612 in the
            // 720-high example.
            continueButton.Top = ScannedDevicesListView.Bottom + 32;

            // Covers the whole screen and is laid out again on every pass, so its dialogs follow a
            // resize.
            dialogsView.Size = Size;
            dialogsView.Layout();
        }
    }
}
