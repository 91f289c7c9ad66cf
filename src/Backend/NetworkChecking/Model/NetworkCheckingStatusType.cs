/*
 * Connectivity states ordered from NotInitialized, the zero default, up to Connected.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public enum NetworkCheckingStatusType
    {
        NotInitialized,
        NotReachable,
        ReachableNotConnected,
        Connected
    }
}
