using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.TireSize;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Keeps each source card of a paired-devices screen showing the device of its source in the
    /// active device set (name, connection, signal, current value, classic trainer and tire size)
    /// and opens the scan screen of a card's type from its change button.
    /// </summary>
    public class PairedDevicesScreenController : BaseScreenController
    {
        private readonly Dictionary<DeviceSourceType, DeviceSourceViewBase> views = new Dictionary<DeviceSourceType, DeviceSourceViewBase>();
        private readonly Dictionary<DeviceSourceType, AbstractDevice> shownSources = new Dictionary<DeviceSourceType, AbstractDevice>();
        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;

        /// <summary>
        /// Set when the screen is opened from the first-time device setup: with no power source
        /// yet, the power scan opens at once.
        /// </summary>
        public bool FromSetup { get; set; }

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("paired_devices");
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userManager = IoC.Get<IUserManager>();
            gameObject.AddComponent<DeviceAdapterStatusController>();
        }

        protected override void Start()
        {
            base.Start();

            if (FromSetup && views.ContainsKey(DeviceSourceType.CyclingPower) && GetSource(DeviceSourceType.CyclingPower) == null)
            {
                ChangeButtonAction(DeviceSourceType.CyclingPower);
            }
        }

        public void AddView(DeviceSourceType type, DeviceSourceViewBase view)
        {
            views[type] = view;
            view.Clear();
        }

        public void ChangeButtonAction(DeviceSourceType type)
        {
            ScreensController.Push(ScanDevicesScreenBase.CreateScreen(type));
        }

        public override void OnClose()
        {
            base.OnClose();
            deviceSetManager.ReleaseRemovedDevices();
            deviceSetManager.UpdateCrashReports();
        }

        protected void Update()
        {
            foreach (var pair in views)
            {
                UpdateView(pair.Key, pair.Value);
            }
        }

        private void UpdateView(DeviceSourceType type, DeviceSourceViewBase view)
        {
            var source = GetSource(type);
            var device = source?.SourceDevices.FirstOrDefault();
            if (!shownSources.TryGetValue(type, out var shown) || shown != source)
            {
                shownSources[type] = source;
                if (device == null)
                {
                    view.Clear();
                    view.SetTrainerData(null, null);
                    return;
                }

                view.SetName(device.Name);
                view.SetConnectButton(I18n.Settings.Get("devicesChangeButton"));
                view.SetTrainerData((source as SpeedToPowerDevice)?.Trainer, CurrentTireSize());
            }

            if (device == null)
            {
                return;
            }

            view.SetConnectionStatus(device.ConnectionStatus);
            view.SetSignalStrength(deviceSetManager.DeviceAdapter.SignalStrength(device.Address));
            var attribute = type.RequiredAttribute();
            view.SetValueUnits(SelectedDeviceViewController.FormatSample(attribute, source.CurrentValue(attribute), userManager.GetUser().UnitSystem));
        }

        /// <summary>
        /// The power card shows the power source or, for a classic trainer, the speed-to-power one.
        /// </summary>
        private AbstractDevice GetSource(DeviceSourceType type)
        {
            var set = deviceSetManager.DeviceSet;
            return type == DeviceSourceType.CyclingPower
                ? set.GetSource(DeviceSourceType.CyclingPower) ?? set.GetSource(DeviceSourceType.CyclingSpeedToPower)
                : set.GetSource(type);
        }

        /// <summary>
        /// The listed tire size whose circumference is the environment's wheel circumference.
        /// </summary>
        private static TireSize.TireSize CurrentTireSize()
        {
            var circumference = (int)Math.Round(DeviceEnvironment.GetInstance().WheelCircumference * 1000);
            return TireSizeHelper.TireSizes.FirstOrDefault(size => size.Circumference == circumference)
                   ?? new TireSize.TireSize($"{circumference} mm", circumference);
        }
    }
}
