/*
 * Lets a runner pair speed, heart rate and cadence sources: three source views, each created by
 * the platform subclass, registered with the controller by type and wired to its change action.
 * Speed fills a tall left panel, while heart rate and cadence stack in the right column around a
 * shared centre line. Keyboard or remote navigation is rebuilt on Start and whenever the dialog
 * count changes, and while any dialog shows it points only at the first dialog's main button.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.Running.PlatformSpecific;
using Sydenor.UI.Dialog;

namespace Sydenor.UI.Device.Running {

    public abstract class RunningPairedDevicesScreenBase : ScreenWithBackground {

        #region Constants

        protected DeviceSourceViewBase speedSourceView;
        protected DeviceSourceViewBase heartRateSourceView;
        protected DeviceSourceViewBase cadenceSourceView;

        #endregion

        #region UI Elements

        private UINavigation navigation;

        protected DevicesTitleView titleView;

        private DialogsView dialogsView;

        #endregion

        #region Views

        protected int BottomInset { get; } = 45;

        #endregion

        // abstract methods
        protected abstract DeviceSourceViewBase CreateDeviceSourceView();

        #region Panel sizes

        /// <summary>
        /// The left panel takes half the height left after the title, the inset and 96; each right
        /// panel takes a third after 38. Example: Height 720 and title 80 give a left height of
        /// (720-80-45-96)*0.5 = 249.5 and right heights of (720-80-45-38)/3 ≈ 185.7.
        /// </summary>
        protected Vector2 LeftPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 96f) * 0.5f);

        protected Vector2 RightPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 38f) / 3f);

        #endregion

        #region UIScreen Implementation

        private PairedDevicesScreenController Controller { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Chooses the concrete subclass per platform; the desktop variant is passed in two of the
        /// platform slots.
        /// </summary>
        public static UIScreen CreateScreen() {
            return CreateScreen<
                RunningPairedDevicesScreenBase,
                RunningPairedDevicesScreenDesktop,
                RunningPairedDevicesScreenMobile,
                RunningPairedDevicesScreenDesktop>();
        }

        /// <summary>
        /// The controller must exist before Initialize, which hands Controller.ChangeButtonAction
        /// and AddView to every source view.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            Controller = AddComponent<PairedDevicesScreenController>();
        }

        /// <summary>
        /// Navigation is first built here, after Initialize has created the views and the
        /// navigation component.
        /// </summary>
        protected override void Start() {
            base.Start();

            UpdateNavigation();
        }

        protected override void Initialize() {
            base.Initialize();

            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("runningDevicesScreenTitle"));
            titleView.CloseButtonAction = Close;
            titleView.CloseButton.ButtonComponent.Select();

            speedSourceView = CreateDeviceSourceView();
            speedSourceView.name = "speedSourceView";
            speedSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            speedSourceView.SetSourceType(DeviceSourceType.RunningSpeed);
            Controller.AddView(DeviceSourceType.RunningSpeed, speedSourceView);

            heartRateSourceView = CreateDeviceSourceView();
            heartRateSourceView.name = "heartRateSourceView";
            heartRateSourceView.SetSourceType(DeviceSourceType.HeartRate);
            heartRateSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            Controller.AddView(DeviceSourceType.HeartRate, heartRateSourceView);

            cadenceSourceView = CreateDeviceSourceView();
            cadenceSourceView.name = "cadenceSourceView";
            cadenceSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            cadenceSourceView.SetSourceType(DeviceSourceType.RunningCadence);
            Controller.AddView(DeviceSourceType.RunningCadence, cadenceSourceView);

            dialogsView = UIRect.Create<DialogsView>(transform);
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;

            navigation = AddComponent<UINavigation>();
        }

        #endregion

        #region Layout

        protected override void LayoutChildren() {
            base.LayoutChildren();

            speedSourceView.Size = LeftPanelSize;
            heartRateSourceView.Size = RightPanelSize;
            cadenceSourceView.Size = RightPanelSize;

            // Shared centre line, shifted by half of the title height minus 36. Heart rate ends 10
            // before it and cadence starts 10 after it, leaving a 20 gap, while speed is centred
            // on it.
            float baseY = CenterY + (titleView.Height - 36)/2;
            speedSourceView.Right = Width * 0.5f - 10f;
            speedSourceView.CenterY = baseY;
            heartRateSourceView.Left = Width * 0.5f + 10f;
            heartRateSourceView.Bottom = baseY - 10f;
            cadenceSourceView.Left = heartRateSourceView.Left;
            cadenceSourceView.Top = baseY + 10f;

            dialogsView.Size = Size;
            dialogsView.Layout();
        }

        #endregion

        #region Navigation

        private void UpdateNavigation() {
            // Also reached through NumberOfDialogsChanged, so a disabled navigation component is
            // left as it is.
            if (!navigation.enabled) {
                return;
            }

            navigation.Clear();

            // While a dialog shows, the graph holds only the first dialog's main button, so focus
            // stays on it.
            if (dialogsView.IsAnyDialogDisplayed) {
                Node dialogNode = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                navigation.Default = dialogNode;
                navigation.Deselect();
            }
            else {
                Node speedNode = navigation.Add(speedSourceView.ChangeButton.ButtonComponent);
                Node hrNode = navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
                Node cadNode = navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
                Node closeNode = navigation.Add(titleView.CloseButton.ButtonComponent);

                // The links wrap around: from speed, Right goes to heart rate; Down goes from
                // heart rate to cadence, from cadence to close, and from close back to heart rate;
                // Left from speed also wraps to close.
                hrNode.Left(speedNode).Right(closeNode).Down(cadNode).Up(closeNode);
                cadNode.Left(speedNode).Right(closeNode).Down(closeNode).Up(hrNode);
                speedNode.Left(closeNode).Right(hrNode).Down(closeNode).Up(closeNode);
                closeNode.Left(hrNode).Right(speedNode).Down(hrNode).Up(cadNode);

                navigation.Default = speedNode;
            }

            navigation.UpdateTopology();
        }

        #endregion
    }
}
