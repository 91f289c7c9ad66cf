/*
 * Achievement goal kinds with units in their names; Unknown, zero, is the default.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public enum CareerInAppUpdateableAchievementsGoals
    {
        Unknown = 0,
        DistanceInMeters = 1,
        ElevationInMeters = 2,
        MovingTimeInSeconds = 3,
        KCalBurned = 4
    }
}
