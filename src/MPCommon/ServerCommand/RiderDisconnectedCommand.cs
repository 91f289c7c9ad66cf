using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// A rider left the room.
    /// </summary>
    public class RiderDisconnectedCommand
    {
        public ushort NetId { get; set; }

        public void Write(NetDataWriter writer)
        {
            writer.Put((byte)MessageType.RiderDisconnected);
            writer.Put(NetId);
        }

        public static RiderDisconnectedCommand Read(NetDataReader reader)
        {
            return new RiderDisconnectedCommand { NetId = reader.GetUShort() };
        }
    }
}
