/*
 * Declares one asynchronous sign-in call that yields a FacebookAuthResult to the caller.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public interface IFacebookAuthProvider
    {
        Task<FacebookAuthResult> SignInWithFacebookAsync();
    }
}
