using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    /// <summary>
    /// Mobile cycling screen; it uses the mobile source panels.
    /// </summary>
    public class CyclingPairedDevicesScreenMobile : CyclingPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return UIRect.Create<DeviceSourceViewMobile>(transform);
        }
    }
}
