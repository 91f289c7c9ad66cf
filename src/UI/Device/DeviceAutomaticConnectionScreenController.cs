/*
 * Runs one automatic device scan for the connection screen and turns its outcome into screen
 * states. Start begins the scan and shows the connecting state. When the scan reports completion,
 * the presence of a cycling power source decides between the connected and error states. The
 * screen's buttons call SkipSelectManually, StartRide and Close. Close, SkipSelectManually and
 * OnDestroy each cancel a scan that is still running.
 */
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Caliburn.Micro;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenController : BaseScreenController
    {
        private DeviceSetManager deviceSetManager;

        private DeviceAutomaticConnectionScreenBase screen;
        private AutoscanController autoscanController;

        protected override void Awake()
        {
            base.Awake();

            // The screen component is looked up on this object; the screen's Awake adds this
            // controller, so the screen is expected to be present here.
            screen = GetComponent<DeviceAutomaticConnectionScreenBase>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            Connect();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            CancelAndDisposeAutoscan();
        }

        public void SkipSelectManually()
        {
            CancelAndDisposeAutoscan();

            RemoveDevice();

            screen.Close();

            // Manual selection continues on the paired devices screen for the cycling profile,
            // starting with no cycling power source, since RemoveDevice cleared it above.
            var pairedDevicesScreen = PairedDevicesScreenFactory.CreateScreen(Sydenor.Backend.User.Settings.SportProfile.Cycling, BuildConfig.IsLorvavoApp, true);
            ScreensController.Push(pairedDevicesScreen);
        }

        public void StartRide()
        {
            screen.Close();

            // Passing true also searches inactive children. When no dashboard controller is found,
            // the screen simply closes and no tutorial starts.
            var dashboardController = ScreensController.GetComponentInChildren<DashboardScreenController>(true);
            if (dashboardController != null)
            {
                dashboardController.StartTrainingTutorial();
            }
        }

        public void Close()
        {
            CancelAndDisposeAutoscan();

            screen.Close();
        }

        private void CancelAndDisposeAutoscan()
        {
            // Cancel is called only on a scan that was created and is not yet disposed, so calling
            // this before Start, or after the scan is disposed, does nothing.
            if ((autoscanController != null) && (autoscanController.Disposed == false))
            {
                autoscanController.Cancel();
            }
        }

        private void Connect()
        {
            // AutoscanCompleted is passed as the scan's completion callback, and the connecting
            // view is shown once the scan object exists.
            autoscanController = new AutoscanController(AutoscanCompleted, AutoscanStartFromType.Onboarding);

            screen.ShowConnectingView();
        }

        private void AutoscanCompleted()
        {
            // Success is judged only by whether the device set now holds a cycling power source,
            // not by any result from the scan itself.
            var deviceSource = deviceSetManager.DeviceSet.GetSource(DeviceSourceType.CyclingPower);
            if (deviceSource != null)
            {
                screen.ShowConnectedView(deviceSource.Name);
            }
            else
            {
                RemoveDevice();

                screen.ShowErrorView();
            }
        }

        private void RemoveDevice()
        {
            // Clearing the cycling power source and then releasing removed devices leaves no power
            // device selected before the error view or manual selection takes over.
            deviceSetManager.SetSource(DeviceSourceType.CyclingPower, null);

            deviceSetManager.ReleaseRemovedDevices();
        }
    }
}
