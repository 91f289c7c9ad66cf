/*
 * Sets up desktop device scanning: adds the support buttons, places help and chat side by side 32
 * below the scanned-device list with 16 between them, and uses the desktop selected-device view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific {

    public class ScanDevicesScreenDesktop : ScanDevicesScreenBase {

        protected override void Initialize() {
            base.Initialize();

            CreateSupportButtons();
        }

        #region Layout

        protected override void LayoutChildren() {
            base.LayoutChildren();

            helpButton.Left = 52;
            helpButton.Top = ScannedDevicesListView.Bottom + 32;
            chatButton.Left = helpButton.Right + 16;
            chatButton.Top = ScannedDevicesListView.Bottom + 32;
        }

        #endregion

        public override SelectedDeviceViewBase CreateSelectedDeviceView() {
            return UIRect.Create<SelectedDeviceViewDesktop>(transform, null);
        }
    }
}
