using System;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// A sign-in service: each sign-in gives the OAuth2 token for the API.
    /// </summary>
    public interface IAuthAdapter
    {
        Task<OAuth2Token> LoginByUserCredentialsAsync(string email, string password);

        Task<OAuth2Token> SignUpByUserCredentialsAsync(string user, string password);

        Task<OAuth2Token> SignInByFacebookTokenAsync(string accessToken);

        Task<OAuth2Token> SignInByAppleTokensAsync(byte[] identityToken, byte[] authorizationCode, string rawNonce);

        void SignOut();

        /// <summary>
        /// The exception for the caller to throw in place of a failed sign-in's exception.
        /// </summary>
        Exception HandleAuthException(Exception e, AuthType authType);
    }
}
