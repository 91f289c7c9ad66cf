/*
 * Reasons a connection changed: connecting, connected, failed or canceled.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceConnectionChangeReason
    {
        Connecting = 0,
        Connected,
        Failed,
        Canceled
    }
}
