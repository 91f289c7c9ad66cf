/*
 * Outcome codes with fixed values: Unknown 0, Success 1, Timeout 2, Fail 99.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public enum CheckAttemptResultType
    {
        Unknown = 0,
        Success = 1,
        Timeout = 2, 
        Fail = 99
    }
}
