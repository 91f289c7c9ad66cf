using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// A rider's status changed; Time is the rider's race time in milliseconds at that moment.
    /// </summary>
    public class RiderStatusCommand
    {
        public ushort NetId { get; set; }
        public RiderStatus Status { get; set; }
        public uint Time { get; set; }

        public static RiderStatusCommand Read(NetDataReader reader)
        {
            return new RiderStatusCommand
            {
                NetId = reader.GetUShort(),
                Status = (RiderStatus)reader.GetByte(),
                Time = reader.GetUInt()
            };
        }
    }
}
