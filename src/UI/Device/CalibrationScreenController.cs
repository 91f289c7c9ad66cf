using Sydenor.Backend.Device;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Shows on the calibration screen whether the device to calibrate is reachable: the
    /// calibration text while it is connected, else its connection status.
    /// </summary>
    public class CalibrationScreenController : BaseScreenController
    {
        private CalibrationScreen screen;
        private BaseDevice device;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("calibration");
            screen = GetComponent<CalibrationScreen>();
        }

        public void SetDevice(BaseDevice value)
        {
            device = value;
        }

        protected void Update()
        {
            switch (device?.ConnectionStatus)
            {
                case DeviceConnectionStatus.Connected:
                    screen.SetStatus(I18n.Settings.Get("deviceCalibrationLabel"));
                    break;
                case DeviceConnectionStatus.Connecting:
                    screen.SetStatus(I18n.Settings.Get("devicesConnecting"));
                    break;
                default:
                    screen.SetStatus(I18n.Settings.Get("devicesDisconnected"));
                    break;
            }
        }
    }
}
