/*
 * Carries one user's refreshed achievement list, both set once through the constructor.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Achievements
{
    public class CareerAchievementsRefreshedMessage
    {
        public List<CareerAchievementData> Achievements { get; }
        public int UserId { get; }

        public CareerAchievementsRefreshedMessage(List<CareerAchievementData> achievements, int userId)
        {
            // The caller's list reference is stored directly, so later changes to it show here.
            Achievements = achievements;
            UserId = userId;
        }
    }
}
