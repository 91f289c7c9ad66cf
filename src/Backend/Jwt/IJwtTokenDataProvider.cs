namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Gives the claims of a JWT.
    /// </summary>
    public interface IJwtTokenDataProvider
    {
        /// <summary>
        /// Throws for text that is not a JWT with a JSON object payload.
        /// </summary>
        JwtTokenData Decode(string token);
    }
}
