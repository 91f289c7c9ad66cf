namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Upcoming comes first, then Actual while running, then Finished.
    /// </summary>
    public enum ChallengeStatus
    {
        Upcoming = 0,
        Actual,
        Finished
    }
}
