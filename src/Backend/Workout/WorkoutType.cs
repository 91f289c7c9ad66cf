/*
 * Workout kinds; All is -1, so Power starts at zero.
 */
namespace Sydenor.Backend.Workout {
    public enum WorkoutType {
        All = -1,
        Power,
        PowerWeight,
        FTP,
        Slope
    }
}
