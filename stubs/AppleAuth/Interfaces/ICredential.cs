// Stand-in for the Sign in with Apple plugin's ICredential: what a successful login gives.
namespace AppleAuth.Interfaces
{
    public interface ICredential
    {
    }
}
