/*
 * Runs the automatic device scan behind AutoscanScreen. Start wires the screen's close action to
 * cancel the scan. It starts an AutoscanController only when the device adapter is on, and
 * otherwise completes at once. Update pushes the scan's current stage to the screen every frame.
 * On completion it records which sources the bike device set has and sends analytics. It then
 * either starts training directly or replaces the screen with the paired devices screen.
 */
using System;
using Sydenor.UI.Common.Screens;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Utils;
using System.Linq;
using Sydenor.Backend.Analytics;

namespace Sydenor.UI.Device {
  public class AutoscanScreenController : BaseScreenController {

    private AutoscanScreen screen;

    /// <summary>
    /// Defaults to StartTraining and is handed to AutoscanController, so it must be set before
    /// Start runs to take effect.
    /// </summary>
    public AutoscanStartFromType CallerActionType { get; set; } = AutoscanStartFromType.StartTraining;
    public Action                StartTrainingAction { get; set; }
    private AutoscanController           scanController;
    private readonly AutoSetupAnalytics analytics = new AutoSetupAnalytics();
    private DeviceSetManager            deviceSetManager;
    private UserData                    userData;
    private bool                        powerSourceSetOnStart;


    protected override void Awake() {
      base.Awake();
      SetCrashHandlerScreenName("auto_scan");
      deviceSetManager   = IoC.Get<DeviceSetManager>();
      userData           = IoC.Get<IUserManager>().GetUser();
      gameObject.AddComponent<DeviceAdapterStatusController>();
    }

    protected override void Start() {
      base.Start();

      screen = GetComponent<AutoscanScreen>();
      // Uses a null-conditional call because scanController stays null when the adapter was off.
      screen.CloseAction = () => {
        scanController?.Cancel();
      };

      if (deviceSetManager.DeviceAdapter.State == DeviceAdapterState.On) {
        powerSourceSetOnStart = deviceSetManager.BikeDeviceSet?.ReadyForTraining ?? false;
        scanController = new AutoscanController(AutoscanCompleted, CallerActionType);
      }
      else {
        // With the adapter off no scan runs, and completion uses whatever sources the device set
        // already holds.
        AutoscanCompleted();
      }
    }

    protected void Update() {
      // Progress is only polled while a scan controller exists.
      if (scanController != null) {
        screen.SetProgress(scanController.Progress);
      }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Disposes the scan with this component; the controller may be null if no scan was
        // started.
        scanController?.Dispose();
    }

    private void StartTraining() {
      screen.Close();
      // This is only reached from AutoscanCompleted after StartTrainingAction was checked to be
      // non-null.
      StartTrainingAction();
    }

    private void AutoscanCompleted() {
      analytics.SourcesCount(deviceSetManager.BikeDeviceSet.SourceDevices.Count());
      analytics.Power(deviceSetManager.BikeDeviceSet.PowerSource != null);
      analytics.Cadence(deviceSetManager.BikeDeviceSet.CadenceSource != null);
      analytics.Resistance(deviceSetManager.BikeDeviceSet.ResistanceController != null);
      analytics.HeartRate(deviceSetManager.BikeDeviceSet.HeartRateSource != null);

      // Auto-start is tried only when segmentation is not done or the ride tutorial is completed.
      // Training starts only when there is a power source, a resistance controller and a
      // StartTrainingAction. Every other path records Cancel if a StartTrainingAction was set, or
      // Fail if not, and opens the paired devices screen.
      if (!userData.SegmentationDone || userData.RideTutorialCompleted) {
        if (deviceSetManager.BikeDeviceSet?.PowerSource != null) {
          if (deviceSetManager.BikeDeviceSet?.ResistanceController != null && StartTrainingAction != null) {
            analytics.AutoStart(AutoSetupAnalytics.AutoStartType.Success);
            StartTraining();
          }
          else {
            analytics.AutoStart(StartTrainingAction != null ? AutoSetupAnalytics.AutoStartType.Cancel : AutoSetupAnalytics.AutoStartType.Fail);
            NavigatePairedDevicesScreen();
          }
        }
        else {
          analytics.AutoStart(StartTrainingAction != null ? AutoSetupAnalytics.AutoStartType.Cancel : AutoSetupAnalytics.AutoStartType.Fail);
          NavigatePairedDevicesScreen();
        }
      }
      else {
        analytics.AutoStart(StartTrainingAction != null ? AutoSetupAnalytics.AutoStartType.Cancel : AutoSetupAnalytics.AutoStartType.Fail);
        NavigatePairedDevicesScreen();
      }
      // Analytics are sent once on every completion path, after the outcome has been recorded.
      analytics.Send();
    }

    public override void OnClose() {
      base.OnClose();
      deviceSetManager.UpdateCrashReports();
    }
    
    private void NavigatePairedDevicesScreen() {
      screen.Close();
      // The current screen closes before the paired devices screen for the active sport profile is
      // pushed.
      ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(deviceSetManager.ActiveSportProfile, BuildConfig.IsLorvavoApp));
    }

  }


}
