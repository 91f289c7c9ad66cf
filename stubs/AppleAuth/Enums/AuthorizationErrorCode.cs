// Stand-in for the Sign in with Apple plugin's AuthorizationErrorCode: why a login failed, as IAppleError.Code.
namespace AppleAuth.Enums
{
    public enum AuthorizationErrorCode
    {
        Canceled = 1,
        Failed
    }
}
