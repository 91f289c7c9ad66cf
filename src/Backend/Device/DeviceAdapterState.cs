/*
 * Adapter states; Unknown is zero, the default value.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceAdapterState
    {
        Unknown = 0,
        Unavailable,
        NotReady,
        On,
        Disposed
    }
}
