namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Reads the parts of a compact JWT (header.payload.signature).
    /// </summary>
    public interface IJwtTokenProvider
    {
        /// <summary>
        /// The payload as JSON text. Throws FormatException for text that is not a JWT.
        /// </summary>
        string ReadPayload(string token);
    }
}
