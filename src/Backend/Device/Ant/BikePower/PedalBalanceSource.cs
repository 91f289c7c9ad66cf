namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Which pedal the pedal power percentage belongs to (bit 7 of the pedal power byte).
    /// </summary>
    public enum PedalBalanceSource
    {
        Unknown = 0,
        RightPedal = 1
    }
}
