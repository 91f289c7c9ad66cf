/*
 * Declares one asynchronous sign-in call that yields an AppleAuthResult to the caller.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login.AuthProvider.Apple
{
    public interface IAppleAuthProvider
    {
        Task<AppleAuthResult> SignInWithAppleAsync();
    }
}
