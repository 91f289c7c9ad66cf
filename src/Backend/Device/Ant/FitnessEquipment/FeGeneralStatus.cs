namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// FE state, bits 4-6 of byte 7 of every FE data page.
    /// </summary>
    public enum FeGeneralStatus : byte
    {
        Reserved = 0,
        AsleepOff = 1,
        Ready = 2,
        InUse = 3,
        FinishedPaused = 4
    }
}
