/*
 * Fakes the ANT hardware interface for tests: it always reports Ready and never scans. Connecting
 * a channel calls the callback at once with a configuration for device 1, and every write reports
 * success. A test drives incoming data by calling Send, which raises ChannelResponseEvent
 * synchronously on the caller's thread, as a broadcast message on the channel derived from the
 * address. Info builds the matching DeviceInfo, named after its address, so the backend can be
 * handed a device it will find on this feed.
 */
using System;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant.HwInterface;

namespace Sydenor.Tests.Backend.Device.Ant
{
    /// <summary>
    /// An ANT stick whose channels open at once and take every write, and whose device sends
    /// the pages a test hands it, on the test's thread.
    /// </summary>
    internal sealed class PageFeed : IAntHwInterface
    {
        public AntState AntState => AntState.Ready;

        /// <summary>
        /// The state never changes, so handlers are dropped rather than stored and are never
        /// raised.
        /// </summary>
        public event AntStateChangedHandler AntStateChangedEvent
        {
            add { }
            remove { }
        }

        public event ChannelResponseHandler ChannelResponseEvent;

        public bool IsScanning => false;

        public AntChannelId GetChannelId(string address) => AntChannelId.FromAddress(address);

        public ChannelConfiguration ConnectChannel(AntChannelId channelId, ChannelConnectedCallback callback)
        {
            // The callback runs before the configuration is returned, so the caller sees the
            // channel as connected before it holds the configuration.
            callback?.Invoke(this, channelId);
            return ChannelConfiguration.ForDevice(1, channelId);
        }

        public void ReleaseChannel(ChannelConfiguration config)
        {
        }

        public bool WriteData(ChannelConfiguration config, byte[] data, WriteDataCallback callback)
        {
            callback?.Invoke(this, config, true);
            return true;
        }

        public bool StartScan() => false;

        public void StopScan()
        {
        }

        public void Dispose()
        {
        }

        public void Send(string address, params byte[] page)
        {
            // A leading byte 1 is put before the page bytes, so an 8-byte page reaches handlers as
            // 9 bytes of broadcast contents.
            var contents = new byte[] { 1 }.Concat(page).ToArray();
            ChannelResponseEvent?.Invoke(this, GetChannelId(address),
                new AntResponse(1, DateTime.Now, (byte)AntMessageId.BroadcastDataMessage0X4E, contents));
        }

        public static DeviceInfo Info(string address, params SydenorAttribute[] attributes) =>
            new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, address).Name(address).AddAttributes(attributes).Build();
    }
}
