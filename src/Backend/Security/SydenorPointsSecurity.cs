/*
 * Computes a 32-bit checksum from a ride's start timestamp, points and distance by dividing,
 * taking the bitwise complement and swapping the two 16-bit halves.
 */
namespace Sydenor.Backend.Security
{
    public static class SydenorPointsSecurity
    {
        public static uint CalculateChecksum(long startTimestamp, int points, double distanceMeters)
        {
            // The +1 keeps the divisor non-zero when points and distance are both 0. For example,
            // timestamp 100 with 0 and 0 gives 100, its complement is 0xFFFFFF9B, and swapping the
            // halves returns 0xFF9BFFFF.
            var t = ~(uint)(startTimestamp / (points + distanceMeters + 1));
            var mask1 = (t & (0x0000ffff)) << 16;
            var mask2 = (t & (0xffff0000)) >> 16;
            return mask1 | mask2;
        }
    }
}
