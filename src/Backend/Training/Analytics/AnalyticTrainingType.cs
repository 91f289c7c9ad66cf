namespace Sydenor.Backend.Training.Analytics
{
    public enum AnalyticTrainingType
    {
        Workout,
        GroupRide,
        Race,
        TimeTrial,
        /// <summary>
        /// Training is a ride with real time turned off.
        /// </summary>
        Training    //Training is a Ride with disabled Real Time
    }
}
