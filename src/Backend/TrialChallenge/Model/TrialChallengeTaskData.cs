/*
 * Data contract for one challenge task. DataMember names map JSON keys to properties, for example
 * "orderingKey" to Order. IsCompleted has no mapping and is set locally from stored completion
 * ids.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrialChallenge.Model
{
    public class TrialChallengeTaskData
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "orderingKey")] public int Order { get; set; }
        [DataMember(Name = "ghostsCount")] public int GhostCount { get; set; }
        [DataMember(Name = "type")] public TrialChallengeTaskType TaskType { get; set; }
        [DataMember(Name = "routeId")] public int RouteId { get; set; }
        [DataMember(Name = "workoutId")] public int WorkoutId { get; set; }
        [DataMember(Name = "imageUrl")] public string ImageUrl { get; set; }
        [DataMember(Name = "detailUrl")] public string DetailUrl { get; set; }

        public bool IsCompleted { get; set; }
    }
}
