/*
 * Gives the simulator interface a device adapter with no real connection behind it. Starting a
 * scan at once reports the one fixed simulator descriptor. Creating a device builds a
 * SimulatorDevice only for that descriptor's address. The adapter counts as on until it is
 * disposed, and the scanning flag only records whether StartScan ran without a later StopScan. The
 * descriptor is static and shared, so a caller can create the device straight from it without
 * scanning.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// Adapter of the simulator interface: a scan finds the one simulator device, which can be
    /// every source of the bike and the run set.
    /// </summary>
    public class SimulatorDeviceAdapter : BaseDeviceAdapter
    {
        /// <summary>
        /// The only address DoCreateDevice accepts.
        /// </summary>
        public const string SimulatorAddress = "SIM-1";

        private readonly IDeviceEnvironment environment;
        private bool scanning;

        public SimulatorDeviceAdapter(IDeviceEnvironment environment, IEventAggregator messenger) : base(messenger)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Built once and shared by every adapter instance; it offers both the cycling and the
        /// running source types, so one device can fill sources of both sets.
        /// </summary>
        public static DeviceInfo SimulatorDeviceInfo { get; } =
            new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.Simulator, SimulatorAddress)
                .Name("Simulator")
                .Manufacturer("Sydenor")
                .AddAttributes(SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed, SydenorAttribute.HeartRate)
                .AddSourceTypes(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.HeartRate |
                                DeviceSourceType.CyclingControllable | DeviceSourceType.RunningSpeed |
                                DeviceSourceType.RunningCadence | DeviceSourceType.RunningPower)
                .Build();

        public override IEnumerable<ConnectionInterface> Interfaces => new[] { ConnectionInterface.Simulator };

        public override DeviceAdapterState State => IsDisposed ? DeviceAdapterState.Disposed : DeviceAdapterState.On;

        public override bool IsScanning => scanning;

        public override bool StartScan()
        {
            if (IsDisposed)
            {
                return false;
            }

            scanning = true;
            // Reported synchronously on every successful StartScan, so a repeated scan reports the
            // same descriptor again.
            ReportFoundDevice(SimulatorDeviceInfo);
            return true;
        }

        public override void StopScan()
        {
            scanning = false;
        }

        protected override BaseDevice DoCreateDevice(DeviceInfo deviceInfo)
        {
            // Any other address gives null; the environment and messenger given to the constructor
            // are handed on to the device.
            return deviceInfo.Address == SimulatorAddress ? new SimulatorDevice(deviceInfo, environment, Messenger) : null;
        }
    }
}
