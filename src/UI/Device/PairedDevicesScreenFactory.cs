using PeldaRia.UI;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Device.Lorvavo;
using Sydenor.UI.Device.Running;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Picks the paired devices screen for the sport profile and app flavour.
    /// </summary>
    public static class PairedDevicesScreenFactory
    {
        /// <summary>
        /// fromSetup is true when the screen is opened from the first-time device setup.
        /// </summary>
        public static UIScreen CreateScreen(SportProfile sportProfile, bool isLorvavoApp, bool fromSetup = false)
        {
            if (isLorvavoApp)
            {
                return UIRect.Create<LorvaVoDeviceScreen>();
            }

            if (sportProfile == SportProfile.Running)
            {
                return RunningPairedDevicesScreenBase.CreateScreen();
            }

            return CyclingPairedDevicesScreenBase.CreateScreen(fromSetup);
        }
    }
}
