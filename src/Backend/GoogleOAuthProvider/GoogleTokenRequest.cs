using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.GoogleOAuthProvider
{
    public class GoogleTokenRequest : HttpDataRequestBase<IDictionary<string, string>>
    {
        /// <summary>
        /// Google's OAuth2 token endpoint, which every request from this class targets.
        /// </summary>
        private static readonly Uri TokenRequestURI = new Uri("https://www.googleapis.com/oauth2/v4/token");
        public string TokenRequestBody { get; }

        public GoogleTokenRequest(string code, string codeVerifier, string redirectURI, string clientID, string clientSecret) :
            base(HttpMethod.Post, TokenRequestURI, QueueId.ServiceRequests, "application/x-www-form-urlencoded")
        {
            // Only the redirect URI is escaped with Uri.EscapeDataString; the other values are
            // inserted as given. Scope is sent empty, and grant_type is fixed to
            // authorization_code.
            TokenRequestBody  = string.Format("code={0}&redirect_uri={1}&client_id={2}&code_verifier={3}&client_secret={4}&scope=&grant_type=authorization_code", 
                code, Uri.EscapeDataString(redirectURI), clientID, codeVerifier, clientSecret);
        }

        /// <summary>
        /// Exchanges an authorization code plus a code verifier at Google's token endpoint, sending
        /// the fields form-encoded on the ServiceRequests queue. The top-level JSON must be an
        /// object. Each value is turned into a string, so a number 3600 becomes "3600", while a
        /// null value stays null.
        /// </summary>
        protected override IDictionary<string, string> ParseResult(string responseStr)
        {
            return ((IDictionary<string, object>)fastJSON.JSON.Parse(responseStr)).ToDictionary(x=> x.Key, x => x.Value?.ToString());
        }

        protected override string GetRequestContentBody()
        {
            return TokenRequestBody;
        }
    }
}
