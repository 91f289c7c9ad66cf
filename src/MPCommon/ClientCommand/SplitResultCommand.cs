using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ClientCommand
{
    /// <summary>
    /// A racer passed a split: the split's index and the racer's time.
    /// </summary>
    public class SplitResultCommand
    {
        public short SplitIndex { get; set; }
        public SplitResult Result { get; set; }

        public void Write(NetDataWriter writer)
        {
            writer.Put((byte)MessageType.SplitResult);
            writer.Put(SplitIndex);
            writer.Put(Result.UserId);
            writer.Put(Result.Time);
        }
    }
}
