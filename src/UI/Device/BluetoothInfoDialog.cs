/*
 * Supplies the fixed title and description that the InfoDialog base shows for the Bluetooth
 * requirement, the same on every platform.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
    public class BluetoothInfoDialog : Sydenor.UI.Dialog.InfoDialog
    {
        protected override string GetDescriptionText()
        {
            return "Your Bluetooth has to be enabled. Bluetooth 4.0 (and newer) or Bluetooth Smart is supported.";
        }

        protected override string GetTitleText()
        {
            return "Bluetooth";
        }
    }
}
