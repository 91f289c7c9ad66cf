using System;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Byte 2 of the auto-zero pages: bit 0 auto zero on, bit 1 auto zero supported.
    /// </summary>
    [Flags]
    public enum AutoZeroStatusFlags : byte
    {
        None = 0,
        AutoZeroStatus = 0x01,
        AutoZeroEnable = 0x02
    }
}
