namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Byte 3 of the command status page 0x47.
    /// </summary>
    public enum CommandStatus : byte
    {
        Pass = 0,
        Fail = 1,
        NotSupported = 2,
        Rejected = 3,
        Pending = 4,
        Uninitialized = 255
    }
}
