using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// The other riders' latest values, sent unreliable: a count byte and that many records, as
    /// many as fit in one packet.
    /// </summary>
    public class RidersRuntimeDataCommand
    {
        public List<RiderRuntimeRecord> Records { get; set; } = new List<RiderRuntimeRecord>();

        public static RidersRuntimeDataCommand Read(NetDataReader reader)
        {
            var command = new RidersRuntimeDataCommand();
            int count = reader.GetByte();
            for (int i = 0; i < count; i++)
            {
                command.Records.Add(RiderRuntimeRecord.Read(reader));
            }

            return command;
        }
    }
}
