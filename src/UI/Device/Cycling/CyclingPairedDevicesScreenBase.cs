/*
 * Abstract cycling paired-devices screen that creates four device source views, one per cycling
 * source type, and registers each with the PairedDevicesScreenController added in Awake.
 * Subclasses supply the concrete view through CreateDeviceSourceView, and CreateScreen picks the
 * desktop or mobile subclass. The panel heights come from the screen height, so the tall left
 * panel matches the stacked right column. Navigation is rebuilt on Start and whenever the dialog
 * count changes, and it covers either the open dialog or the four change buttons and the close
 * button.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.Cycling.PlatformSpecific;

namespace Sydenor.UI.Device.Cycling
{
    /// <summary>
    /// Paired-devices screen for cycling: one tall power panel on the left (with the classic
    /// trainer and tire size when power comes from speed), with cadence, heart rate and the
    /// controllable trainer stacked on the right.
    /// </summary>
    public abstract class CyclingPairedDevicesScreenBase : ScreenWithBackground
    {
        protected DeviceSourceViewBase powerSourceView;
        protected DeviceSourceViewBase cadenceSourceView;
        protected DeviceSourceViewBase heartRateSourceView;
        protected DeviceSourceViewBase controllableSourceView;

        private UINavigation navigation;

        protected DevicesTitleView titleView;

        private DialogsView dialogsView;

        /// <summary>
        /// Space kept free below the panels, used in RightPanelSize.
        /// </summary>
        protected int BottomInset { get; } = 45;

        protected abstract DeviceSourceViewBase CreateDeviceSourceView();

        /// <summary>
        /// The left panel is as high as the three right panels with their two 20 px gaps.
        /// </summary>
        protected Vector2 LeftPanelSize => new Vector2(447, RightPanelSize.y * 3f + 40f);

        /// <summary>
        /// Example: Height 800 with an 80 px title gives (800-80-45-76)/3 = 199.67 per right panel
        /// and 599+40 = 639 for the left; starting at 98, the panels end at 737, which leaves 63 px
        /// below.
        /// </summary>
        protected Vector2 RightPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 76f) / 3f);

        private PairedDevicesScreenController Controller { get; set; }

        /// <summary>
        /// Picks a platform variant; fromSetup marks the first-time device setup.
        /// </summary>
        public static UIScreen CreateScreen(bool fromSetup)
        {
            // The desktop subclass fills two of the three variant slots and the mobile subclass
            // fills the other.
            var screen = CreateScreen<
                CyclingPairedDevicesScreenBase,
                CyclingPairedDevicesScreenDesktop,
                CyclingPairedDevicesScreenMobile,
                CyclingPairedDevicesScreenDesktop>();
            // Works right after creation because Awake has already added the controller.
            screen.Controller.FromSetup = fromSetup;
            return screen;
        }

        protected override void Awake()
        {
            base.Awake();

            // The controller must exist before Initialize, which wires views into it.
            Controller = AddComponent<PairedDevicesScreenController>();
        }

        protected override void Start()
        {
            base.Start();

            // Builds the first navigation graph once Initialize has created every view and the
            // navigation component.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("cyclingDevicesScreenTitle"));
            titleView.CloseButtonAction = Close;

            powerSourceView = CreateSourceView("powerSourceView", DeviceSourceType.CyclingPower);
            cadenceSourceView = CreateSourceView("cadenceSourceView", DeviceSourceType.CyclingCadence);
            heartRateSourceView = CreateSourceView("heartRateSourceView", DeviceSourceType.HeartRate);
            controllableSourceView = CreateSourceView("controllableSourceView", DeviceSourceType.CyclingControllable);

            dialogsView = UIRect.Create<DialogsView>(transform);
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;

            navigation = AddComponent<UINavigation>();
        }

        private DeviceSourceViewBase CreateSourceView(string viewName, DeviceSourceType type)
        {
            // Each call asks the subclass for a new view, so the four panels are separate
            // instances of the platform's view type.
            DeviceSourceViewBase view = CreateDeviceSourceView();
            view.name = viewName;
            // All four panels share one change handler and are registered with the controller
            // under their own source type.
            view.ChangeDeviceAction = Controller.ChangeButtonAction;
            view.SetSourceType(type);
            Controller.AddView(type, view);
            return view;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            powerSourceView.Size = LeftPanelSize;
            cadenceSourceView.Size = RightPanelSize;
            heartRateSourceView.Size = RightPanelSize;
            controllableSourceView.Size = RightPanelSize;

            float top = titleView.Height + 18f;
            // The left panel ends 10 px left of centre and the right column starts 10 px right of
            // it, a 20 px gap in total.
            powerSourceView.Right = Width * 0.5f - 10f;
            powerSourceView.Top = top;
            cadenceSourceView.Left = Width * 0.5f + 10f;
            cadenceSourceView.Top = top;
            heartRateSourceView.Left = cadenceSourceView.Left;
            // Each right panel sits 20 px below the previous one; these are the gaps LeftPanelSize
            // adds.
            heartRateSourceView.Top = cadenceSourceView.Bottom + 20f;
            controllableSourceView.Left = cadenceSourceView.Left;
            controllableSourceView.Top = heartRateSourceView.Bottom + 20f;

            // The dialogs view covers the whole screen and is laid out explicitly here.
            dialogsView.Size = Size;
            dialogsView.Layout();
        }

        /// <summary>
        /// Rebuilt whenever the dialog count changes. While a dialog is open, only its main button
        /// is reachable.
        /// </summary>
        private void UpdateNavigation()
        {
            // While the navigation component is disabled, the graph is left as it was last built.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            if (dialogsView.IsAnyDialogDisplayed)
            {
                // Only the first dialog's main button becomes a node.
                Node dialogNode = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                navigation.Default = dialogNode;
                navigation.Deselect();
            }
            else
            {
                Node powerNode = navigation.Add(powerSourceView.ChangeButton.ButtonComponent);
                Node cadNode = navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
                Node hrNode = navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
                Node ctrlNode = navigation.Add(controllableSourceView.ChangeButton.ButtonComponent);
                Node closeNode = navigation.Add(titleView.CloseButton.ButtonComponent);

                // Down runs through the right column to close and back to cadence, and up runs the
                // other way; left from any right panel goes to power, right from power goes to
                // cadence, and close lies on both sides of power.
                cadNode.Left(powerNode).Right(closeNode).Down(hrNode).Up(closeNode);
                hrNode.Left(powerNode).Right(closeNode).Down(ctrlNode).Up(cadNode);
                ctrlNode.Left(powerNode).Right(closeNode).Down(closeNode).Up(hrNode);
                powerNode.Left(closeNode).Right(cadNode).Down(closeNode).Up(closeNode);
                closeNode.Left(cadNode).Right(powerNode).Down(cadNode).Up(ctrlNode);

                // Power is selected by default when no dialog is open.
                navigation.Default = powerNode;
            }

            navigation.UpdateTopology();
        }
    }
}
