/*
 * Sport ids stored in one byte; only values 8 and 9 are named.
 */
namespace Sydenor.Backend.Activity
{
    public enum ActivitySportId : byte
    {
        ErgoCycling = 8,
        ErgoRunning = 9
    }
}
