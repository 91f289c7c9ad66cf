namespace Sydenor.Backend.Career.Achievements
{
    /// <summary>
    /// Numbered from 1001, above the SydenorAttribute values, which end at 101.
    /// </summary>
    public enum CareerAchievementSampleAttribute
    {
        Distance = 1001,
        Time = 1002,
        Elevation = 1003,
        KCal = 1004
    }
}
