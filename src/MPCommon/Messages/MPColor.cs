/*
 * Sends an RGB colour in network messages as three bytes: Serialize writes R, G and B in that
 * order, and Deserialize reads them back in the same order.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// An opaque RGB colour, one byte a channel.
    /// </summary>
    public struct MPColor
    {
        public MPColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(R);
            writer.Put(G);
            writer.Put(B);
        }

        public static MPColor Deserialize(NetDataReader reader)
        {
            // C# evaluates arguments left to right, so the three reads fill R, G and B in the
            // order they were written.
            return new MPColor(reader.GetByte(), reader.GetByte(), reader.GetByte());
        }
    }
}
