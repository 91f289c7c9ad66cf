namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Planned comes first, then Actual while running, then Finished.
    /// </summary>
    public enum ChallengeStatus
    {
        Planned = 0,
        Actual,
        Finished
    }
}
