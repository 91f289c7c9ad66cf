/*
 * Device connection transports; Simulator is zero, the default value.
 */
namespace Sydenor.Backend.Device
{
    public enum ConnectionInterface
    {
        Simulator = 0,
        BLE,
        ANT,
        LorvaVo
    }
}
