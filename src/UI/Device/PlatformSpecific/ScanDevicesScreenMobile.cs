/*
 * Sets up mobile device scanning: the list and selected-device views are shortened by an 80-unit
 * bottom inset so the continue, help and chat buttons fit 20 above the bottom edge.
 * CreateSelectedDeviceView also creates a hidden HWInfoDialog and connects the mobile view's info
 * action to ShowInfoDialog, which activates that dialog.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific {
    public class ScanDevicesScreenMobile : ScanDevicesScreenBase {

        #region Constants

        private const int BottomInset = 80;

        #endregion
        
        #region UI Elements

        private HWInfoDialog infoDialog;
        private HWInfoView infoView;

        #endregion
        
        protected override void Initialize() {
            base.Initialize();

            CreateSupportButtons();
        }

        #region Layout

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Both panels share the height left after the title bar and the inset.
            ScannedDevicesListView.Height = Height - TitleView.Height - BottomInset;
            SelectedDeviceView.Height = Height - TitleView.Height - BottomInset;
            continueButton.Bottom = Bottom - 20f;
            helpButton.Left = 52f;
            helpButton.Bottom = Bottom - 20f;
            chatButton.Left = helpButton.Right + 16;
            chatButton.Bottom = Bottom - 20f;
        }

        #endregion

        /// <summary>
        /// Forwards the view to the info dialog, so this setter can only be used after
        /// CreateSelectedDeviceView has created infoDialog.
        /// </summary>
        public HWInfoView InfoView {
            get => infoView;
            set {
                this.infoView = value;
                infoDialog.InfoView = infoView;
            }
        }
        
        public override SelectedDeviceViewBase CreateSelectedDeviceView() {
            SelectedDeviceViewMobile selectedDevice = UIRect.Create<SelectedDeviceViewMobile>(transform, null);
            selectedDevice.ShowInfoAction = ShowInfoDialog;
            
            infoDialog = UIRect.Create<HWInfoDialog>(transform, null);
            infoDialog.Hidden = true;

            return selectedDevice;
        }

        public void ShowInfoDialog(HWInfoView infoView) {
            this.infoDialog.Active = true;
        }
    }
}
