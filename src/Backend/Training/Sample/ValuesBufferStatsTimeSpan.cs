/*
 * Stat windows of 5 s, 30 s, 1 min, 5 min and 20 min; ordinals run 0 to 4 and are not seconds.
 */
namespace Sydenor.Backend.Training.Sample
{
    public enum ValuesBufferStatsTimeSpan
    {
        TimeSpan5Seconds,
        TimeSpan30Seconds,
        TimeSpan1Minute,
        TimeSpan5Minutes,
        TimeSpan20Minutes
    }
}
