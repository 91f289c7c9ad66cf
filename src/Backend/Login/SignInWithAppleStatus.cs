/*
 * Lists the outcomes of an Apple sign-in attempt; Unknown is first, so it is the default value.
 */
namespace Sydenor.Backend.Login
{
    public enum SignInWithAppleStatus
    {
        Unknown,
        Unsupported,
        Success,
        Cancelled,
        Failed
    }
}
