using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// What is saved of the device sets: the sources of the bike and the run set, the bike type
    /// and the simulator settings. RunSources is null in data saved before running was supported
    /// (version 1.1.0).
    /// </summary>
    public class DeviceSetData
    {
        public const int DefaultSimulatorPower = 150;

        public bool SimulatorAdapterOn;
        public int SimulatorPower = DefaultSimulatorPower;
        public BikeType BikeType = BikeType.Road;
        public List<DeviceSourceData> BikeSources = new List<DeviceSourceData>();
        public List<DeviceSourceData> RunSources = new List<DeviceSourceData>();

        /// <summary>
        /// Empty sets with the simulator off; a new instance on each call.
        /// </summary>
        public static DeviceSetData DefaultDeviceSetsData => new DeviceSetData();

        public DeviceSetData Clone()
        {
            var clone = (DeviceSetData)MemberwiseClone();
            clone.BikeSources = BikeSources?.Select(s => s.Clone()).ToList();
            clone.RunSources = RunSources?.Select(s => s.Clone()).ToList();
            return clone;
        }
    }
}
