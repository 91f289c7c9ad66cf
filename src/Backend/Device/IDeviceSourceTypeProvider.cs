namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Tells which sources a device serves.
    /// </summary>
    public interface IDeviceSourceTypeProvider
    {
    }
}
