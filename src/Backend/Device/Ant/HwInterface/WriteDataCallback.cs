namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Tells whether the device acknowledged the data written on the channel of config.
    /// </summary>
    public delegate void WriteDataCallback(IAntHwInterface source, ChannelConfiguration config, bool success);
}
