namespace Sydenor.Backend.Device.Ant.Cadence
{
    /// <summary>
    /// Pages of the ANT+ cadence sensor (low 7 bits of byte 0); the names end with the number.
    /// </summary>
    public enum CadencePage : byte
    {
        DefaultDataPage0X00 = 0x00,
        CumulativeOperatingTime0X01 = 0x01,
        ManufacturerInfo0X02 = 0x02,
        ProductInfo0X03 = 0x03,
        BatteryStatus0X04 = 0x04,
        MotionAndCadence0X05 = 0x05
    }
}
