/*
 * Tells the autoscan check screen whether an ANT or BLE adapter is on, then opens either the
 * automatic connection screen or the paired devices screen. Awake gets the screen and the device
 * set manager, Start does a first check and sends it to the screen, and Update repeats the check
 * every frame. Both navigation methods close this screen before pushing the next one.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckScreenController : ScreenController
    {
        /// <summary>
        /// Only these two interfaces are polled, and one adapter being on is enough.
        /// </summary>
        private readonly ConnectionInterface[] interfaces = {ConnectionInterface.ANT, ConnectionInterface.BLE};
        public bool IsAnyAdapterOn { get; private set; }

        private AutoscanCheckScreenBase screen;
        private DeviceSetManager deviceSetManager;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<AutoscanCheckScreenBase>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateState();
            // UpdateState only calls SetState when the result differs from the stored flag, which
            // starts as false, so with every adapter off the screen would never get its first
            // state without this call.
            screen.SetState(IsAnyAdapterOn);
        }

        protected void Update()
        {
            UpdateState();
        }

        public void StartAutoscan()
        {
            screen.Close();

            var autoscanScreen = UIScreen.CreateScreen<
                DeviceAutomaticConnectionScreenBase,
                DeviceAutomaticConnectionScreenDesktop,
                DeviceAutomaticConnectionScreenMobile,
                DeviceAutomaticConnectionScreenDesktop>();

            ScreensController.Push(autoscanScreen);
        }

        public void StartManualConnection()
        {
            // As in StartAutoscan, this screen is closed before the next one is pushed.
            screen.Close();
            var screenObject = PairedDevicesScreenFactory.CreateScreen(SportProfile.Cycling, BuildConfig.IsLorvavoApp, true);
            ScreensController.Push(screenObject);
        }

        private void UpdateState()
        {   
            // Runs every frame, so screen.SetState is only called when the result flips.
            var isAdapterOn = interfaces.Any(i => deviceSetManager.DeviceAdapter.GetState(i) == DeviceAdapterState.On);
            if (IsAnyAdapterOn == isAdapterOn)
                return;

            IsAnyAdapterOn = isAdapterOn; 
            screen.SetState(IsAnyAdapterOn);
        }
    }
}
