// Part of the Facebook SDK stand-in: the ILoginResult that FB's login hands to its callback.
namespace Facebook.Unity
{
    internal sealed class LoginResult : ILoginResult
    {
        public LoginResult(bool cancelled, string error, AccessToken accessToken)
        {
            Cancelled = cancelled;
            Error = error;
            AccessToken = accessToken;
        }

        public bool Cancelled { get; }

        public string Error { get; }

        public AccessToken AccessToken { get; }
    }
}
