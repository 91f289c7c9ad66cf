namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Low nibble of byte 7 of the trainer page 0x19: whether the trainer can hold the target
    /// power.
    /// </summary>
    public enum FeTrainerFlagsBits : byte
    {
        OperatingAtTargetPower = 0,
        SpeedTooLow = 1,
        SpeedTooHigh = 2,
        TargetPowerLimitUndetermined = 3
    }
}
