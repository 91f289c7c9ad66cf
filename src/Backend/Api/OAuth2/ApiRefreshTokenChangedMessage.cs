namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// Message carrying the user id and the refresh token that a token refresh gave in place of
    /// the old one.
    /// </summary>
    public class ApiRefreshTokenChangedMessage
    {
        public readonly int UserId;
        public readonly string RefreshToken;

        public ApiRefreshTokenChangedMessage(int userId, string refreshToken)
        {
            UserId = userId;
            RefreshToken = refreshToken;
        }
    }
}
