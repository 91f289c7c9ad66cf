/*
 * Holds one source as plain public fields. From captures a device descriptor together with the
 * source type it was chosen for. ToDeviceInfo rebuilds a descriptor through the builder. Clone
 * copies the record with its own Attributes list.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// One saved source of a device set: the source type and the device descriptor it was set to,
    /// enough to make the device again on the next start.
    /// </summary>
    public class DeviceSourceData
    {
        /// <summary>
        /// The role the device was chosen for; what the device can do is in SupportedSourceTypes.
        /// </summary>
        public DeviceSourceType SourceType;
        public ConnectionInterface Interface;
        public string Address;
        public string Name;
        public string Manufacturer;
        /// <summary>
        /// Starts empty, so a new record never has a null list.
        /// </summary>
        public List<SydenorAttribute> Attributes = new List<SydenorAttribute>();
        public DeviceSourceType SupportedSourceTypes;

        public static DeviceSourceData From(DeviceSourceType sourceType, DeviceInfo info)
        {
            return new DeviceSourceData
            {
                SourceType = sourceType,
                Interface = info.Interface,
                Address = info.Address,
                Name = info.Name,
                Manufacturer = info.Manufacturer,
                Attributes = info.SupportedAttributes.ToList(),
                SupportedSourceTypes = info.SupportedSourceTypes
            };
        }

        /// <summary>
        /// A null Attributes list, for example from loaded data, is built as an empty attribute
        /// set.
        /// </summary>
        public DeviceInfo ToDeviceInfo()
        {
            return new DeviceInfo.DeviceInfoBuilder(Interface, Address)
                .Name(Name)
                .Manufacturer(Manufacturer)
                .AddAttributes(Attributes ?? new List<SydenorAttribute>())
                .AddSourceTypes(SupportedSourceTypes)
                .Build();
        }

        public DeviceSourceData Clone()
        {
            var clone = (DeviceSourceData)MemberwiseClone();
            // The clone gets its own list, so changes to its attributes never reach the original.
            clone.Attributes = Attributes?.ToList() ?? new List<SydenorAttribute>();
            return clone;
        }
    }
}
