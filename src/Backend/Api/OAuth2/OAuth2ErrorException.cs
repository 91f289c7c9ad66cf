namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// OAuth2 error other than an invalid client or an invalid grant.
    /// </summary>
    public class OAuth2ErrorException : ApiException
    {
        public OAuth2Error Error { get; }

        public OAuth2ErrorException(OAuth2Error error) : this(error, null)
        {
        }

        public OAuth2ErrorException(OAuth2Error error, string reason)
            : base(error?.Description ?? error?.Code ?? reason)
        {
            Error = error;
        }
    }
}
