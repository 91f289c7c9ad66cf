/*
 * Gives each device slot of the running paired-devices screen a mobile source view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Running.PlatformSpecific {
    
    public class RunningPairedDevicesScreenMobile : RunningPairedDevicesScreenBase {

        protected override DeviceSourceViewBase CreateDeviceSourceView() {
            return UIRect.Create<DeviceSourceViewMobile>(transform);
        }
    }
}
