using System.Collections.Generic;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Challenges after a refresh; null when the refresh failed.
    /// </summary>
    public class ChallengesRefreshedMessage
    {
        public IReadOnlyList<ChallengeData> Challenges { get; }

        public ChallengesRefreshedMessage(IReadOnlyList<ChallengeData> challenges)
        {
            Challenges = challenges;
        }
    }
}
