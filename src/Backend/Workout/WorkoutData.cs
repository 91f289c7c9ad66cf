/*
 * Workout fields as used by the parsers and update requests, including duration, the Tss and If
 * values, the interval and instruction lists, video and picture URLs, and a recommended route id.
 */
using Sydenor.Backend.Category;
using System.Collections.Generic;

namespace Sydenor.Backend.Workout
{
    public class WorkoutData : CategoryItemDataBase
    {
        public string Name;
        public WorkoutType Type;
        public WorkoutCertification Certification;
        public int AuthorUserId;
        public string AuthorName;
        public string Description;
        public float Tss;
        public float If;
        public float Duration;
        public string VideoPreviewUrl;
        public string VideoUrl;
        public bool IsFavourite;
        public string PromoPictureUrl;
        public List<WorkoutIntervalData> Intervals;
        public List<WorkoutInstructionData> Instructions;
        public int RecommendedRouteId;
    }
}
