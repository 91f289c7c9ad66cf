namespace Sydenor.Backend.Challenge
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Manager for downloading, caching and registering challenges from the backend.
    /// </summary>
    public interface IChallengeManager
    {
        /// <summary>
        /// Returns the challenges from the internal cache.
        /// Note that this method and <see cref="GetFreshChallengesAsync"/> are using the same in-memory cache.
        /// </summary>
        IReadOnlyList<ChallengeData> GetChallenges();

        /// <summary>
        /// Downloads fresh challenges from the backend and stores it to the in-memory cache.
        /// </summary>
        Task<IReadOnlyList<ChallengeData>> GetFreshChallengesAsync();


        /// <summary>
        /// Registers the user for the challenge with the given id.
        /// </summary>
        Task Register(int id);
    }
}
