using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Keeps the signed-in user's challenges in memory, downloads them again once they go stale
    /// (on refresh) or when asked, and announces every download with ChallengesRefreshedMessage.
    /// </summary>
    public class ChallengeManager : EventAggregatorSubscriber, IChallengeManager, IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ChallengeManager));

        /// <summary>
        /// With AlwaysRefreshFromApi set, challenges go stale after one minute instead of one hour.
        /// </summary>
        private static readonly TimeSpan ChallengesSyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(1);

        private readonly int userId;
        private readonly CacheSyncOne<IReadOnlyList<ChallengeData>> challengesCacheSync;

        /// <summary>
        /// Empty until the first download succeeds.
        /// </summary>
        private IReadOnlyList<ChallengeData> challenges = new List<ChallengeData>();

        public ChallengeManager(int userId) : base(null, true)
        {
            this.userId = userId;
            challengesCacheSync = new CacheSyncOne<IReadOnlyList<ChallengeData>>(
                () => challenges,
                RefreshChallenges,
                ChallengesSyncSpan);
        }

        public IReadOnlyList<ChallengeData> GetChallenges()
        {
            return challengesCacheSync.Get();
        }

        /// <summary>
        /// Failures throw as the API operation does (ApiNetworkException, ApiErrorException, ...).
        /// </summary>
        public Task<IReadOnlyList<ChallengeData>> GetFreshChallengesAsync()
        {
            challengesCacheSync.SetExpired();
            return challengesCacheSync.GetFreshAsync();
        }

        public async Task Register(int id)
        {
            await new ApiOperationRegisterChallenge(id).SendAsync();
            log.Info($"User {userId} registered for challenge {id}");
        }

        /// <summary>
        /// Downloads the challenges when they are stale. A failure is only logged, so the next
        /// refresh tries again.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (!challengesCacheSync.IsExpired())
            {
                return;
            }

            try
            {
                await challengesCacheSync.GetFreshAsync();
            }
            catch (Exception e)
            {
                log.Warn(e, $"Challenges of user {userId} cannot be refreshed: {e.Message}");
            }
        }

        private async Task<IReadOnlyList<ChallengeData>> RefreshChallenges()
        {
            IReadOnlyList<ChallengeData> fresh = null;
            try
            {
                fresh = await new ApiOperationGetChallenges().SendAsync();
                if (fresh != null && !Disposed)
                {
                    challenges = fresh;
                }
            }
            finally
            {
                // Published after a failure too, so listeners also learn that the refresh ended.
                if (!Disposed)
                {
                    messenger.PublishOnCurrentThread(new ChallengesRefreshedMessage(fresh));
                }
            }

            return fresh;
        }
    }
}
