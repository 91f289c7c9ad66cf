/*
 * Opens the debug screen for a device: the screen is created, given the device, then pushed onto
 * the screen stack.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Device.Lorvavo {
    
    public class LorvaVoDeviceScreenController : BaseScreenController {

        public void NavigateToDebugScreen(BaseDevice device) {
            DebugScreen screen = UIRect.Create<DebugScreen>();
            screen.Controller.SetDevice(device);
            ScreensController.Push(screen);
        }
    }
}
