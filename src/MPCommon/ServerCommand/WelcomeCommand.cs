using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// First message after the connection is accepted: the network id the server gave this rider
    /// (0 for a watcher) and the room's connection limitation.
    /// </summary>
    public class WelcomeCommand
    {
        public ushort NetId { get; set; }
        public ConnectionLimitationStatus ConnectionLimitation { get; set; }

        public static WelcomeCommand Read(NetDataReader reader)
        {
            return new WelcomeCommand
            {
                NetId = reader.GetUShort(),
                ConnectionLimitation = (ConnectionLimitationStatus)reader.GetByte()
            };
        }
    }
}
