namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// channelId is the device the response belongs to: the channel's id for a device channel, the
    /// sender's id for the scan channel.
    /// </summary>
    public delegate void ChannelResponseHandler(IAntHwInterface sender, AntChannelId channelId, AntResponse response);
}
