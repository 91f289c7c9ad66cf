/*
 * Message carrying one refreshed workout, set once at construction.
 */
namespace Sydenor.Backend.Workout
{

    public class WorkoutRefreshedMessage
    {
        public WorkoutRefreshedMessage(WorkoutData data)
        {
            Data = data;
        }

        public WorkoutData Data { get; }
    }
}
