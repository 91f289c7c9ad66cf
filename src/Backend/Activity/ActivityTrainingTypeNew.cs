namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Explicit values, with 0 meaning unspecified; keep the numbers unchanged when adding members.
    /// </summary>
    public enum ActivityTrainingTypeNew
    {
        Unspecified = 0,
        /*
             A ride with no particular route just for fun.
         */
        FreeRide = 1,
        /*
             A ride with a particular route.
         */
        Route = 2,
        /*
             A ride trying to simulate a race with another real-world person based on their results on a given route.
         */
        RouteTimeTrial = 3,
        /*
             A video workout or any other workout done without a particular route.
         */
        Workout = 4,
        /*
             A ride that is simulating an FTP test.
         */
        WorkoutFtpTest = 5,
        /*
             A ride when you are doing a race.
         */
        Race = 6,
        /*
             A ride when you are doing a group ride.
         */
        GroupRide = 7
    }
}
