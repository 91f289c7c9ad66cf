using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ClientCommand
{
    /// <summary>
    /// Asks the server for the results of one split (a watcher asks for the finish).
    /// </summary>
    public class RequestSplitResultsCommand
    {
        public short SplitIndex { get; set; }

        public void Write(NetDataWriter writer)
        {
            writer.Put((byte)MessageType.RequestSplitResults);
            writer.Put(SplitIndex);
        }
    }
}
