/*
 * One parsed workout entry: a completion flag, an optional Ftp_tp value and the workout it wraps.
 */
using Sydenor.Backend.Storage;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class TrainingPeaksData : BaseData
    {
        public bool Completed { get; set; }
        
        public int? Ftp_tp { get; set; }

        public WorkoutData Workout { get; set; }
    }
}
