/*
 * Immutable message pairing a user id with an access token, both fixed at construction.
 */
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Api
{
    public class ApiAccessTokenChangedMessage
    {
        public readonly int UserId;
        public readonly string AccessToken;

        public ApiAccessTokenChangedMessage(int userId, string accessToken)
        {
            UserId = userId;
            AccessToken = accessToken;
        }
    }
}
