namespace Sydenor.Backend.Device
{
    using System.Collections.Generic;

    using global::Sydenor.UI.Device;

    /// <summary>
    /// This interface represents a device that can be used as a sample source. 
    /// </summary>
    public interface ISourceDevice
    {
        /// <summary>
        /// Returns source types supported by this device.
        /// </summary>
        DeviceSourceType SupportedSourceTypes { get; }

        /// <summary>
        /// Returns a collection of all source devices.
        /// If this device is a source device, then this collection is expected to contain this device only.
        /// </summary>
        IEnumerable<BaseDevice> SourceDevices { get; }

        /// <summary>
        /// Returns the source device type.
        /// </summary>
        SourceDeviceType Type { get; }
    }
}
