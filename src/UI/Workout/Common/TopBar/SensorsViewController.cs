/*
 * Polls the backend every half second and pushes network status, trainer readiness and heart rate,
 * power and cadence readings into the SensorsView on the same object, and opens the paired-devices
 * screen when that view's button is tapped. Polling starts on enable and stops on disable or
 * destroy; Start also runs one update at once and forces a layout so the first frame shows current
 * data.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsViewController : ViewController
    {
        #region Constants

        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(.5);

        #endregion

        #region Private Fields

        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;
        private INetworkCheckingManager networkCheckingManager;
        private ScreensController screensController;
        private SensorsView view;

        #endregion

        #region Properties

        /// <summary>
        /// Read from the user settings on every access, so it follows profile changes.
        /// </summary>
        public bool IsRunningSelected => userManager.GetSettings().SelectedSportProfile == SportProfile.Running;

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            screensController = FindObjectOfType<ScreensController>();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            userManager = IoC.Get<IUserManager>();
            networkCheckingManager = IoC.Get<INetworkCheckingManager>();

            view = GetComponent<SensorsView>();
        }

        private void OnEnable()
        {
            var fInterval = (float)UpdateInterval.TotalSeconds;
            // The first repeat comes after one interval, which the direct call in Start covers;
            // OnDisable cancels it, so re-enabling does not stack repeats.
            InvokeRepeating(nameof(UpdateValues), fInterval, fInterval);
        }

        protected override void Start()
        {
            base.Start();
            UpdateValues();

            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateValues));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            CancelInvoke(nameof(UpdateValues));
        }

        #endregion

        #region Private Methods

        private void UpdateValues()
        {
            view.UpdateNetworkConnection(networkCheckingManager.CurrentStatus.IsNetworkConnected);

            // For running only the network icon is updated, matching the items the view hides.
            if (IsRunningSelected)
                return;

            view.UpdateTrainerReady(deviceSetManager.BikeDeviceSet.ReadyForTraining);

            // Labels entering a group in the same tick are appended in this order, e.g. all three
            // becoming connected lays out power, cadence, heart rate.
            UpdateAttributeValue(UiSydenorAttribute.Power);
            UpdateAttributeValue(UiSydenorAttribute.Cadence);
            UpdateAttributeValue(UiSydenorAttribute.HeartRate);
        }

        private void UpdateAttributeValue(UiSydenorAttribute attribute)
        {
            var value = deviceSetManager.GetCurrentValue(attribute, userManager.GetUser(), out var connected);
            // The view treats a NaN value with connected set as a sensor without a reading.
            view.UpdateSensorIcon(attribute, connected, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows TV sensors screen.
        /// </summary>
        public void GoToSensorsScreen()
        {
            var screen = PairedDevicesScreenFactory.CreateScreen(userManager.GetSettings().SelectedSportProfile, BuildConfig.IsLorvavoApp, false);
            screensController.Push(screen);
        }

        #endregion
    }
}
