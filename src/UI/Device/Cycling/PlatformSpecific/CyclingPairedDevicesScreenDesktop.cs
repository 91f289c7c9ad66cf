using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    /// <summary>
    /// Desktop cycling screen; it uses the desktop source panels.
    /// </summary>
    public class CyclingPairedDevicesScreenDesktop : CyclingPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return UIRect.Create<DeviceSourceViewDesktop>(transform);
        }
    }
}
