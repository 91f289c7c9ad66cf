/*
 * Entity kinds used with Recombee: events, routes, workouts and challenges.
 */
namespace Sydenor.Backend.Recombee.Models
{
    public enum RecombeeEntityType
    {
        Event,
        Route,
        Workout,
        Challenge
    }
}
