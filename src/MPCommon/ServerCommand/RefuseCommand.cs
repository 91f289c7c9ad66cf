using LiteNetLib.Utils;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// Data of a rejected connect request (or of a disconnect by the server): the reason as a
    /// ClientState byte, e.g. ServerRefusedOldClient.
    /// </summary>
    public class RefuseCommand
    {
        public ClientState Reason { get; set; }

        /// <summary>
        /// An empty reader (a plain reject) reads as DisconnectedByNetwork.
        /// </summary>
        public static RefuseCommand Read(NetDataReader reader)
        {
            return new RefuseCommand
            {
                Reason = reader != null && reader.TryGetByte(out var reason) ? (ClientState)reason : ClientState.DisconnectedByNetwork
            };
        }
    }
}
