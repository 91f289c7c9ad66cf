using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Achievements
{
    /// <summary>
    /// One goal of an achievement, such as "distanceInMeters": the target in the goal
    /// definitions, the amount done so far in the progress.
    /// </summary>
    public class CareerAchievementGoalData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "value")]
        public double Value { get; set; }
    }
}
