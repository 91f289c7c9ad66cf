namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// The app's client credentials were refused, which means this app version is no longer
    /// accepted.
    /// </summary>
    public class OAuth2InvalidClientException : ApiException
    {
        public OAuth2InvalidClientException(string message) : base(message)
        {
        }
    }
}
