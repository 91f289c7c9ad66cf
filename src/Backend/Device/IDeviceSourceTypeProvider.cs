using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Tells which sources a device serves.
    /// </summary>
    public interface IDeviceSourceTypeProvider
    {
        DeviceSourceType GetSourceTypesDeviceIsAssignedTo(AbstractDevice device);
    }
}
