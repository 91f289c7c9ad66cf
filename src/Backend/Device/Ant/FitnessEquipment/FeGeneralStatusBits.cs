using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// High nibble of byte 7 of every FE data page: bits 0-2 the FE state, bit 3 the lap toggle.
    /// </summary>
    [Flags]
    public enum FeGeneralStatusBits : byte
    {
        None = 0,
        StateBit0 = 0x01,
        StateBit1 = 0x02,
        StateBit2 = 0x04,
        LapToggle = 0x08
    }
}
