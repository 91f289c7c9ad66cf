/*
 * Reads a server message with one split's results: a short split index, a ushort count, then that
 * many pairs of int user id and uint time, in that order.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// Every result the server has for one split of the race, fastest first.
    /// </summary>
    public class SplitResultsCommand
    {
        public short SplitIndex { get; set; }
        public List<SplitResult> Results { get; set; } = new List<SplitResult>();

        public static SplitResultsCommand Read(NetDataReader reader)
        {
            var command = new SplitResultsCommand { SplitIndex = reader.GetShort() };
            // A zero count leaves Results empty; a ushort allows at most 65535 results.
            int count = reader.GetUShort();
            for (int i = 0; i < count; i++)
            {
                command.Results.Add(new SplitResult { UserId = reader.GetInt(), Time = reader.GetUInt() });
            }

            return command;
        }
    }
}
