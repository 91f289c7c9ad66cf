using System;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// What a device can be the source of in a device set; a device combines the flags of every
    /// source it can serve.
    /// </summary>
    [Flags]
    public enum DeviceSourceType
    {
        None = 0,
        CyclingPower = 0x001,
        CyclingSpeedToPower = 0x002,
        CyclingCadence = 0x004,
        HeartRate = 0x008,
        CyclingControllable = 0x010,
        RunningSpeed = 0x020,
        RunningCadence = 0x040,
        RunningPower = 0x080,
        RunningControllable = 0x100
    }
}
