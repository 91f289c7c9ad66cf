namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Coarse battery status, bits 4-6 of the battery descriptive byte.
    /// </summary>
    public enum BatteryLifeStatus : byte
    {
        Reserved0X00 = 0,
        New = 1,
        Good = 2,
        Ok = 3,
        Low = 4,
        Critical = 5,
        Invalid = 7
    }
}
