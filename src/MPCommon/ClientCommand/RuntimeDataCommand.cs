using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ClientCommand
{
    /// <summary>
    /// A rider's own runtime data, sent sequenced about ten times a second.
    /// </summary>
    public class RuntimeDataCommand
    {
        public RiderRuntimeData Data { get; set; }

        public void Write(NetDataWriter writer)
        {
            writer.Put((byte)MessageType.RuntimeData);
            Data.Serialize(writer);
        }
    }
}
