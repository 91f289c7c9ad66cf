namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// What a workout is for, as the list request filters it (intervaltypeid); apart from
    /// WorkoutType, which tells what its intervals target.
    /// </summary>
    public enum WorkoutKind
    {
        TrainingWorkout = 1,
        Test = 2,
        TrainingPlan = 3
    }
}
