/*
 * Contract through which each sign-in flow (remembered user, stored user id, email and password,
 * sign-up, Apple, Facebook and a Tg OAuth2 token) produces a LoggedUserInfo asynchronously, while
 * IsLogged and LoggedUserId expose the current session and Logout ends it.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login.AuthProvider.Apple;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Signs the user in and out and keeps the remembered users.
    /// </summary>
    public interface ILoginManager
    {
        bool IsLogged { get; }

        int LoggedUserId { get; }

        Task<LoggedUserInfo> LoginLastLoggedUser();

        Task<LoggedUserInfo> LoginUserById(int userId);

        Task<LoggedUserInfo> LoginByPassword(string email, string password, bool rememberMe);

        Task<LoggedUserInfo> SignUpAsync(string email, string password, bool rememberMe);

        Task<LoggedUserInfo> SignInWithApple(AppleAuthResult appleAuthResult, bool rememberMe);

        Task<LoggedUserInfo> SignInWithFacebook(string accessToken, bool rememberMe);

        /// <summary>
        /// Unlike the other sign-in methods this one takes no rememberMe flag.
        /// </summary>
        Task<LoggedUserInfo> SignInWithTg(OAuth2Token accessToken);

        void Logout();

        /// <summary>
        /// Takes the same integer user id as LoginUserById and LoggedUserId.
        /// </summary>
        void RemoveRememberMe(int id);

        Task<bool> CheckUserEmailAsync(string email);
    }
}
