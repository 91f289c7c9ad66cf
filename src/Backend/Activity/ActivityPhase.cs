/*
 * Normal, warm-up or cool-down phase, pinned to explicit values 0 to 2.
 */
namespace Sydenor.Backend.Activity
{
    public enum ActivityPhase
    {
        Normal = 0,
        Warmup = 1,
        Cooldown = 2
    }
}
