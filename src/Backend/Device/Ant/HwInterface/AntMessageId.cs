namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Ids of the ANT messages the device channels handle; the names end with the message id.
    /// </summary>
    public enum AntMessageId : byte
    {
        ResponseEvent0X40 = 0x40,
        BroadcastDataMessage0X4E = 0x4E,
        AcknowledgedDataMessage0X4F = 0x4F,
        BurstDataMessage0X50 = 0x50,
        ExtendedBroadcastDataMessage0X5D = 0x5D,
        ExtendedAcknowledgedDataMessage0X5E = 0x5E,
        ExtendedBurstDataMessage0X5F = 0x5F
    }
}
