/*
 * Converts achievement goal values to fixed camelCase strings and back, so the two switches below
 * must list the same pairs. Any value or string they don't list falls back to an "unknown" result
 * instead of throwing.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public static class CareerAchievementGoalNamesExtension
    {
        /// <summary>
        /// Enum values outside the four listed, including Unknown, all become "unknown". KCalBurned
        /// maps to "kilocaloriesBurned", not a name built from the enum member.
        /// </summary>
        public static string ConvertToString(this CareerInAppUpdateableAchievementsGoals thiz) =>
            thiz switch
            {
                CareerInAppUpdateableAchievementsGoals.DistanceInMeters => "distanceInMeters",
                CareerInAppUpdateableAchievementsGoals.ElevationInMeters => "elevationInMeters",
                CareerInAppUpdateableAchievementsGoals.KCalBurned => "kilocaloriesBurned",
                CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds => "movingTimeInSeconds",
                _ => "unknown",
            };

        /// <summary>
        /// Matching is exact and case-sensitive, so "DistanceInMeters" or null both yield Unknown;
        /// "unknown" also yields Unknown.
        /// </summary>
        public static CareerInAppUpdateableAchievementsGoals ToAchievementGoalName(this string name) =>
            name switch
            {
                "distanceInMeters" => CareerInAppUpdateableAchievementsGoals.DistanceInMeters,
                "elevationInMeters" => CareerInAppUpdateableAchievementsGoals.ElevationInMeters,
                "kilocaloriesBurned" => CareerInAppUpdateableAchievementsGoals.KCalBurned,
                "movingTimeInSeconds" => CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds,
                _ => CareerInAppUpdateableAchievementsGoals.Unknown
            };
    }
}
