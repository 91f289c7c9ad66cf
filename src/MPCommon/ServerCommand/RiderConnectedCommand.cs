using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// Another rider is in the room, with the network id its runtime data will carry. Sent for
    /// every rider already there when a client joins, and for each rider who joins later.
    /// </summary>
    public class RiderConnectedCommand
    {
        public ushort NetId { get; set; }
        public RiderInfo RiderInfo { get; set; }

        public static RiderConnectedCommand Read(NetDataReader reader)
        {
            var command = new RiderConnectedCommand { NetId = reader.GetUShort(), RiderInfo = new RiderInfo() };
            command.RiderInfo.Deserialize(reader);
            return command;
        }
    }
}
