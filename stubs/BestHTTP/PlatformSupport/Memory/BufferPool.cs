// Stand-in for BestHTTP's BufferPool: hands out byte arrays; this stand-in allocates them and leaves them to the GC.
namespace BestHTTP.PlatformSupport.Memory
{
    public static class BufferPool
    {
        /// <summary>
        /// A pooled array may be longer than asked for when canBeLarger is true; this one always
        /// has exactly the size.
        /// </summary>
        public static byte[] Get(long size, bool canBeLarger)
        {
            return new byte[size];
        }
    }
}
