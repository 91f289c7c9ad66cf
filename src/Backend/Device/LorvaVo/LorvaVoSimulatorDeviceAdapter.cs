/*
 * Presents two fixed simulated devices under the LorvaVo interface. Every StartScan reports the
 * same bike and treadmill descriptors, which differ in address, name, attributes and source types.
 * DoCreateDevice turns a descriptor back into a LorvaVoDevice whose sport follows the address. No
 * hardware is involved, so the adapter is On until disposed and scanning is only a flag.
 */
using Caliburn.Micro;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.LorvaVo
{
    /// <summary>
    /// The partner's simulated devices: a scan finds one bike and one treadmill.
    /// </summary>
    public class LorvaVoSimulatorDeviceAdapter : BaseLorvaVoDeviceAdapter
    {
        public const string BikeAddress = "LORVAVO-SIM-BIKE";
        public const string TreadmillAddress = "LORVAVO-SIM-TREADMILL";

        private readonly IDeviceEnvironment environment;
        private bool scanning;

        public LorvaVoSimulatorDeviceAdapter(IDeviceEnvironment environment, IEventAggregator messenger) : base(messenger)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Built once; the bike lists power and cycling source types including controllable, while
        /// the treadmill has neither power nor cycling types.
        /// </summary>
        public static DeviceInfo BikeInfo { get; } = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.LorvaVo, BikeAddress)
            .Name("Lorvavo Bike Simulator")
            .Manufacturer("Lorvavo")
            .AddAttributes(SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed, SydenorAttribute.HeartRate)
            .AddSourceTypes(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.HeartRate |
                            DeviceSourceType.CyclingControllable)
            .Build();

        public static DeviceInfo TreadmillInfo { get; } = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.LorvaVo, TreadmillAddress)
            .Name("Lorvavo Treadmill Simulator")
            .Manufacturer("Lorvavo")
            .AddAttributes(SydenorAttribute.Speed, SydenorAttribute.Cadence, SydenorAttribute.HeartRate)
            .AddSourceTypes(DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence | DeviceSourceType.HeartRate |
                            DeviceSourceType.RunningControllable)
            .Build();

        public override DeviceAdapterState State => IsDisposed ? DeviceAdapterState.Disposed : DeviceAdapterState.On;

        public override bool IsScanning => scanning;

        public override bool StartScan()
        {
            if (IsDisposed)
            {
                return false;
            }

            scanning = true;
            // Both descriptors are reported on every call, even when a scan is already running.
            ReportFoundDevice(BikeInfo);
            ReportFoundDevice(TreadmillInfo);
            return true;
        }

        public override void StopScan()
        {
            // No scan runs in the background, so this only clears the flag.
            scanning = false;
        }

        protected override BaseDevice DoCreateDevice(DeviceInfo deviceInfo)
        {
            switch (deviceInfo.Address)
            {
                case BikeAddress:
                    return new LorvaVoDevice(deviceInfo, environment, SportProfile.Cycling, Messenger);
                case TreadmillAddress:
                    return new LorvaVoDevice(deviceInfo, environment, SportProfile.Running, Messenger);
                default:
                    // An unknown address yields null, so no device is created.
                    return null;
            }
        }
    }
}
