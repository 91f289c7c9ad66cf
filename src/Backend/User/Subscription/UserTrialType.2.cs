/*
 * Trial states from None through Expired, with None as the zero default.
 */
namespace Sydenor.Backend.User.Subscription
{
    public enum UserTrialType
    {
        None,
        FirstRide,
        VerifyEmail,
        Trial,
        TrialDevice,
        Expired
    }
}
