/*
 * Tells whether a workout is an FTP test by looking at its id; a null workout gives false.
 */
namespace Sydenor.Backend.Workout
{
    public static class WorkoutDataExtension
    {
        public static bool IsFtpTest(this WorkoutData workout)
        {
            return workout != null && WorkoutManager.IsFtpTest(workout.Id);
        }
    }
}
