namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// channelId is the opened channel's id, or null when no channel could be opened.
    /// </summary>
    public delegate void ChannelConnectedCallback(IAntHwInterface source, AntChannelId channelId);
}
