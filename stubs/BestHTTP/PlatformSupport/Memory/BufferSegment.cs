// Stand-in for BestHTTP's BufferSegment: a slice of a byte array.
namespace BestHTTP.PlatformSupport.Memory
{
    public readonly struct BufferSegment
    {
        public BufferSegment(byte[] data, int offset, int count)
        {
            Data = data;
            Offset = offset;
            Count = count;
        }

        public byte[] Data { get; }
        public int Offset { get; }
        public int Count { get; }
    }
}
