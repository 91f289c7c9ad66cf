using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Training.Route
{
    public static class SplitsHelper
    {
        /// <summary>
        /// 1-based rank of a time in seconds among the results at a split. In a race a result with
        /// the same time was there first and ranks ahead; against the leaderboard of a time trial
        /// the rider takes the better place.
        /// </summary>
        public static int GetSplitRank(double time, List<UserSplitResultData> results, bool race)
        {
            var rank = 1;
            if (results == null)
            {
                return rank;
            }

            foreach (var result in results)
            {
                var resultTime = result.Time.TotalSeconds;
                if (resultTime < time || (race && resultTime == time))
                {
                    rank++;
                }
            }

            return rank;
        }
    }
}
