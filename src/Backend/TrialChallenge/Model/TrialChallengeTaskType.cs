/*
 * Three task kinds: ride a route, do a workout, ride a time trial.
 */
namespace Sydenor.Backend.TrialChallenge.Model
{
    public enum TrialChallengeTaskType
    {
        RideRoute,
        DoWorkout,
        RideTimeTrial
    }
}
