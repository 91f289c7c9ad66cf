using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Achievements
{
    /// <summary>
    /// How a sample of a ride changes a goal: Calculate gets the session's increment of the goal
    /// and the sample values by key, and updates the increment.
    /// </summary>
    public class CareerAchievementGoalCalculationRule
    {
        public CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals goal,
            Action<CareerAchievementGoalData, Dictionary<string, double>> calculate)
        {
            Goal = goal;
            Calculate = calculate ?? throw new ArgumentNullException(nameof(calculate));
        }

        public CareerInAppUpdateableAchievementsGoals Goal { get; }

        public Action<CareerAchievementGoalData, Dictionary<string, double>> Calculate { get; }
    }
}
