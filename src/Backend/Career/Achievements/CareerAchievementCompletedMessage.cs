namespace Sydenor.Backend.Career.Achievements
{
    /// <summary>
    /// Published when a training session completes an achievement.
    /// </summary>
    public class CareerAchievementCompletedMessage
    {
        public CareerAchievementCompletedMessage(CareerAchievementData achievement)
        {
            Achievement = achievement;
        }

        public CareerAchievementData Achievement { get; }
    }
}
