// Stand-in for the Sign in with Apple plugin's IAppleIDCredential: an Apple ID login's tokens, as UTF-8 bytes.
namespace AppleAuth.Interfaces
{
    public interface IAppleIDCredential : ICredential
    {
        byte[] IdentityToken { get; }

        byte[] AuthorizationCode { get; }
    }
}
