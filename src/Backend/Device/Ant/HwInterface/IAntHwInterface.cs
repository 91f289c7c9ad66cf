using System;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// The ANT stick: one channel per connected device, plus a background scanning channel while
    /// scanning. Responses of every channel arrive through ChannelResponseEvent.
    /// </summary>
    public interface IAntHwInterface : IDisposable
    {
        AntState AntState { get; }

        event AntStateChangedHandler AntStateChangedEvent;

        event ChannelResponseHandler ChannelResponseEvent;

        bool IsScanning { get; }

        /// <summary>
        /// Null when the address is not an ANT address.
        /// </summary>
        AntChannelId GetChannelId(string address);

        /// <summary>
        /// Opens a channel paired to channelId; the callback gets the channel id once it is open,
        /// or null when no channel could be opened. Returns the configuration of the opened
        /// channel, null when none was opened.
        /// </summary>
        ChannelConfiguration ConnectChannel(AntChannelId channelId, ChannelConnectedCallback callback);

        void ReleaseChannel(ChannelConfiguration config);

        /// <summary>
        /// Sends the 8 bytes as acknowledged data; the callback tells whether the device
        /// acknowledged them. Returns false when nothing could be sent.
        /// </summary>
        bool WriteData(ChannelConfiguration config, byte[] data, WriteDataCallback callback);

        bool StartScan();

        void StopScan();
    }
}
