namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    ///     Message Pages sent by Common Data Pages. All devices that receive data from a trainer should accept the command
    ///     pages.
    /// </summary>
    public enum AntPlusCommonPage : byte
    {
        /// <summary>
        /// Member names repeat the page number so the byte value is visible where the name is used.
        /// </summary>
        CommandStatusRequest0X46 = 0x46,
        CommandStatusResponse0X47 = 0x47,
        GenericCommand0X49 = 0x49,
        OpenChannelCommand0X4A = 0x4A,
        ModeSettingsPage0X4C = 0x4C,
        MultiManufacturerInfo0X4E = 0x4E,
        MultiProductInfo0X4F = 0x4F,
        ManufacturerIdentification0X50 = 0x50,
        ProductInformation0X51 = 0x51,
        BatteryStatus0X52 = 0x52,
        TimeAndDate0X53 = 0x53,
        SubField0X54 = 0x54,
        ErrorDescription0X57 = 0x57
    }
}
