/*
 * Sample attributes with explicit, gapped numbers up to 101; reusing a number would make two
 * members equal aliases, and career sample attributes start at 1001, above these.
 */
namespace Sydenor.Backend
{
    public enum SydenorAttribute
    {
        None = 0,
        HeartRate = 1,
        Cadence = 2,
        Speed = 3,
        Power = 4,
        Altitude = 5,
        PowerBalance = 10,
        Distance = 12,
        Latitude = 18,
        Longitude = 19,
        TargetPower = 23,
        TargetPowerPerKg = 24,
        TargetFTP = 25,
        TargetSlope = 26,
        TorqueEffectivenessLeft = 28,
        TorqueEffectivenessRight = 29,
        PedalSmoothnessLeft = 30,
        PedalSmoothnessRight = 31,
        RealityLevel = 101
    }
}
