using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ClientCommand
{
    /// <summary>
    /// The data of a LiteNetLib connect request: who connects to which route or event, riding or
    /// only watching. A watcher sends no rider info.
    /// </summary>
    public class ConnectCommand
    {
        public const string Key = "SydenorMP";
        public const ushort CurrentProtocolVersion = 1;

        public ushort ProtocolVersion { get; set; } = CurrentProtocolVersion;
        public string ClientAppId { get; set; }
        public bool Watch { get; set; }
        public int RouteId { get; set; }
        /// <summary>
        /// 0 when the ride is not an event; riders of one event share a room, others share the
        /// room of their route.
        /// </summary>
        public int EventId { get; set; }
        public RiderInfo RiderInfo { get; set; }

        public void Write(NetDataWriter writer)
        {
            writer.Put(Key);
            writer.Put(ProtocolVersion);
            writer.Put(ClientAppId ?? string.Empty);
            writer.Put(Watch);
            writer.Put(RouteId);
            writer.Put(EventId);
            if (!Watch)
            {
                RiderInfo.Serialize(writer);
            }
        }
    }
}
