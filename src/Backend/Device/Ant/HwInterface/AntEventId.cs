namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Channel event codes carried by a 0x40 response; the names end with the code.
    /// </summary>
    public enum AntEventId : byte
    {
        ResponseNoError0X00 = 0x00,
        EventRxSearchTimeout0X01 = 0x01,
        EventRxFail0X02 = 0x02,
        EventTx0X03 = 0x03,
        EventTransferRxFailed0X04 = 0x04,
        EventTransferTxCompleted0X05 = 0x05,
        EventTransferTxFailed0X06 = 0x06,
        EventChannelClosed0X07 = 0x07,
        EventRxFailGoToSearch0X08 = 0x08,
        EventChannelCollision0X09 = 0x09,
        EventTransferTxStart0X0A = 0x0A
    }
}
