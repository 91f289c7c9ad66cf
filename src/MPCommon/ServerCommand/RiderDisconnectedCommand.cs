/*
 * Reads a server command that carries the net id of the rider who left, as a single unsigned
 * 16-bit number.
 */
using LiteNetLib.Utils;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// A rider left the room.
    /// </summary>
    public class RiderDisconnectedCommand
    {
        public ushort NetId { get; set; }

        public static RiderDisconnectedCommand Read(NetDataReader reader)
        {
            return new RiderDisconnectedCommand { NetId = reader.GetUShort() };
        }
    }
}
