using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Low nibble of byte 7 of the general FE page: bits 0-1 heart rate source, bit 2 distance
    /// traveled enabled, bit 3 virtual speed.
    /// </summary>
    [Flags]
    public enum FeGeneralCapabilitiesBits : byte
    {
        None = 0,
        HeartRateSourceBit0 = 0x01,
        HeartRateSourceBit1 = 0x02,
        DistanceTraveledEnabled = 0x04,
        VirtualSpeed = 0x08
    }
}
