/*
 * Training-related failure reasons, from subscription, route and race checks to data download,
 * workout loading and FTP problems.
 */
namespace Sydenor.Backend.Utils.Training
{
    public enum FailReason
    {
        SubscriptionCheckFailed,
        RouteCheckFailed,
        OnlineRaceCheckFailed,
        ArDataDownloadFailed,
        MultiplayerServerCheckFailed,
        TvOsNoWeb,
        WorkoutTypeNotSupported,
        InvalidFtp,
        LoadWorkoutFailed,
        WorkoutCheckFailed,
    }
}
