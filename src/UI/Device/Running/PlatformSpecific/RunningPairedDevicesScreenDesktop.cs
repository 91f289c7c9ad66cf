/*
 * Gives each device slot of the running paired-devices screen a desktop source view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Running.PlatformSpecific {

    public class RunningPairedDevicesScreenDesktop : RunningPairedDevicesScreenBase {

        protected override DeviceSourceViewBase CreateDeviceSourceView() {
            return UIRect.Create<DeviceSourceViewDesktop>(transform);
        }
    }
}
