using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Achievements
{
    /// <summary>
    /// A career achievement of one user: its goals, the progress towards them and when it was
    /// started and unlocked. Dates are UTC; DateTime.MinValue means not yet.
    /// </summary>
    public class CareerAchievementData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "userId")]
        public int UserId { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "badge")]
        public CareerBadgeData Badge { get; set; }

        [DataMember(Name = "sydenorPointsReward")]
        public int SydenorPointsReward { get; set; }

        /// <summary>
        /// The achievement that comes before this one in a series, null for the first.
        /// </summary>
        [DataMember(Name = "previousAchievementId")]
        public string PreviousAchievementId { get; set; }

        /// <summary>
        /// Shown only as a notification, never listed among the achievements.
        /// </summary>
        [DataMember(Name = "notificationOnly")]
        public bool NotificationOnly { get; set; }

        [DataMember(Name = "isOutdoor")]
        public bool IsOutdoor { get; set; }

        [DataMember(Name = "startedAt")]
        public DateTime StartedAt { get; set; } = DateTime.MinValue;

        [DataMember(Name = "unlockedAt")]
        public DateTime UnlockedAt { get; set; } = DateTime.MinValue;

        [DataMember(Name = "goalsDefinitions")]
        public List<CareerAchievementGoalData> GoalsDefinitions { get; set; } = new List<CareerAchievementGoalData>();

        [DataMember(Name = "goalsProgress")]
        public List<CareerAchievementGoalData> GoalsProgress { get; set; } = new List<CareerAchievementGoalData>();

        public bool IsCompleted()
        {
            return UnlockedAt != DateTime.MinValue;
        }

        public bool IsStarted()
        {
            return StartedAt != DateTime.MinValue;
        }

        public bool IsInProgress()
        {
            return IsStarted() && !IsCompleted();
        }

        /// <summary>
        /// Done part of all goals together, 0 to 1: the progress sum over the goal sum, e.g. goals
        /// 10 and 20 with progress 5 and 10 give 0.5. A completed achievement gives 1.
        /// </summary>
        public double GetProgress()
        {
            if (IsCompleted())
            {
                return 1.0;
            }

            double goals = GoalsDefinitions?.Sum(g => g.Value) ?? 0;
            if (goals <= 0)
            {
                return 0;
            }

            double done = GoalsProgress?.Sum(p => p.Value) ?? 0;
            return Math.Max(0, Math.Min(1, done / goals));
        }
    }
}
