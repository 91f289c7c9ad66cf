using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// The server has the rider's Finished status (and time); no body.
    /// </summary>
    public class FinishConfirmedCommand
    {
        public void Write(NetDataWriter writer)
        {
            writer.Put((byte)MessageType.FinishConfirmed);
        }
    }
}
