// Stand-in for the Sign in with Apple plugin's IAppleError: why a login failed.
namespace AppleAuth.Interfaces
{
    public interface IAppleError
    {
        /// <summary>
        /// An AuthorizationErrorCode.
        /// </summary>
        int Code { get; }

        string LocalizedDescription { get; }
    }
}
