/*
 * Declares a subclass that adds no members, so it behaves exactly as SelectWorkoutScreenBase.
 */
namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SelectWorkoutScreenMobile : SelectWorkoutScreenBase
    {
    }
}
