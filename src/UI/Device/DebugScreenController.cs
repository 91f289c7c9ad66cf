/*
 * Drives the DebugScreen on the same game object. SetDevice picks the device, and Update, which
 * Unity calls every frame, rebuilds the whole text from it, so changes in status or samples show
 * without any event wiring. While no device is set, the text is set to empty on every frame.
 */
using System.Linq;
using System.Text;
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Writes the device's descriptor, connection, hardware data and current samples to the debug
    /// screen each frame.
    /// </summary>
    public class DebugScreenController : BaseScreenController
    {
        private DebugScreen screen;
        private BaseDevice device;

        protected override void Awake()
        {
            base.Awake();
            // Needs a DebugScreen on the same object; DebugScreen adds this controller in its own
            // Awake.
            screen = GetComponent<DebugScreen>();
        }

        public void SetDevice(BaseDevice value)
        {
            device = value;
        }

        protected void Update()
        {
            if (device == null)
            {
                screen.SetText("");
                return;
            }

            var hw = device.DeviceHwData;
            // The text has four lines: the device's own string, its interface with status and
            // source types, its hardware data, and the current samples joined one per line.
            var text = new StringBuilder()
                .AppendLine(device.ToString())
                .AppendLine($"{device.DeviceInfo.Interface} {device.ConnectionStatus} {device.SupportedSourceTypes}")
                .AppendLine($"{hw.Manufacturer} {hw.Model} serial {hw.Serial} hw {hw.HwRevision} sw {hw.SwRevision} fw {hw.FwRevision} battery {hw.Battery}")
                .AppendLine(string.Join("\n", device.CurrentValues.Select(sample => sample.ToString())));
            screen.SetText(text.ToString());
        }
    }
}
