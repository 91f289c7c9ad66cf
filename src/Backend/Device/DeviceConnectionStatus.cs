/*
 * Connection status, from Connecting at zero through Released at three.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceConnectionStatus
    {
        Connecting = 0,
        Connected,
        Disconnected,
        Released
    }
}
