/*
 * Keeps the base selected-device view unchanged; the desktop and tvOS scan screens both create it.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific {
    
    public class SelectedDeviceViewDesktop : SelectedDeviceViewBase {
    }
}
