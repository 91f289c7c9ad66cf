using System;

namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// Where and as which client the app asks for OAuth2 tokens: the token endpoint is
    /// AccessTokenUri under ServerUri.
    /// </summary>
    public class OAuth2Config
    {
        public Uri ServerUri { get; set; }

        public string AccessTokenUri { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Scope { get; set; }
    }
}
