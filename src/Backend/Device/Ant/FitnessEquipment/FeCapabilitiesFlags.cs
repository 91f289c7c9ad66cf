using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Byte 7 of the capabilities page 0x36: the control modes the trainer supports.
    /// </summary>
    [Flags]
    public enum FeCapabilitiesFlags : byte
    {
        None = 0,
        BasicResistanceSupport = 0x01,
        TargetPowerSupport = 0x02,
        SimulationModeSupport = 0x04
    }
}
