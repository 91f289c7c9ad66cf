namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Pages of the ANT+ bike power profile; the names end with the page number.
    /// </summary>
    public enum BikePowerPage : byte
    {
        Calibration0x01 = 0x01,
        GetAndSetparams0x02 = 0x02,
        MeasurementOutput0x03 = 0x03,
        StandardPowerOnly0x10 = 0x10,
        WheelTorqueMainData0x11 = 0x11,
        CrankTorqueMainData0x12 = 0x12,
        TeAndPs0x13 = 0x13,
        CtfMainData0x20 = 0x20,
        ManufacturerIdentification0X50 = 0x50,
        ProductInformation0X51 = 0x51,
        BatteryStatus0X52 = 0x52
    }
}
