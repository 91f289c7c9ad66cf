/*
 * Supplies the title and a platform-dependent description for the InfoDialog base class that
 * explains ANT+ setup.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
    public class AntInfoDialog : Sydenor.UI.Dialog.InfoDialog
    {
        protected override string GetDescriptionText()
        {
            // Android gets the built-in or external stick hint. Every other platform gets the USB
            // stick instructions.
            return UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android
                ? "Insert ANT+ USB stick to the USB. Make sure any other app is not using the ANT+ stick at the same time."
                : "Build-in ANT+ or external ANT+ stick can be used. Make sure ANT+ drivers are installed.";
        }

        protected override string GetTitleText()
        {
            return "ANT+";
        }
    }
}
