using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Training.Workout
{
    /// <summary>
    /// Settings of the user riding a workout along the workout's route video.
    /// </summary>
    public class WorkoutRiderSettings : BaseRouteRiderSettings
    {
        public WorkoutData WorkoutData { get; set; }
    }
}
