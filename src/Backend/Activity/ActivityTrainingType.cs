/*
 * Training types numbered 0 to 4, from FreeRide first to OnlineRace last.
 */
namespace Sydenor.Backend.Activity
{
    public enum ActivityTrainingType
    {
        FreeRide = 0,
        Route,
        Workout,
        FTPTest,
        OnlineRace 
    }
}
