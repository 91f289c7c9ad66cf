/*
 * Google login by authorization code with a PKCE challenge. BuildRequestedLoginUrl makes a fresh
 * random state and code verifier and puts the verifier's SHA-256 challenge in the authorization
 * URL. When the redirect arrives, ExtractProviderToken parses its query. An error parameter, a
 * missing code or state, or a state that does not match becomes a token with only Error set.
 * Otherwise it exchanges the code for tokens through GoogleTokenRequest and blocks until the
 * exchange ends. state and codeVerifier are shared between the two steps, so only the last built
 * URL can be completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.GoogleOAuthProvider;
using Sydenor.UI.OAuthProviders;
using PeldaRia.Utils;

namespace Sydenor.UI.LoginGoogleWebBrowser
{
	public class GoogleOAuthProviderWebView : OAuthProviderWebView<GoogleProviderToken>
	{
		#region fields
		
		private const string AuthorizedRedirectURI = "https://auth-dev.example/__/auth/handler";
		private const string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
		
		/// <summary>
		/// Regenerated on every URL build; the redirect's state must equal the latest value.
		/// </summary>
		private string state;
		/// <summary>
		/// Sent later in the code exchange; only its hash appears in the URL.
		/// </summary>
		private string codeVerifier;
		private string clientID;
		private string clientSecret;
		
		#endregion
		
		public void InitRequestParams(string clientID, string clientSecret)
		{
			this.clientID = clientID;
			this.clientSecret = clientSecret;
			
			// Stores the credentials and then starts the base request flow, which builds the URL.
			InitRequestParams();
		}

		protected override string BuildRequestedLoginUrl()
		{
			if (string.IsNullOrEmpty(clientID) || string.IsNullOrEmpty(clientSecret))
			{
				return null;
			}
			
			// https://github.com/IdentityModel/OidcClient2#generating-the-authentication-request
			state = RandomDataBase64url(32);
			// 32 random bytes give a 43-character base64url string without padding.
			codeVerifier = RandomDataBase64url(32);
			// S256 challenge: SHA-256 of the verifier's ASCII bytes, which is 32 bytes, encoded as
			// 43 base64url characters.
			string codeChallenge = Base64urlencodeNoPadding(Sha256(codeVerifier));

			string url = $"{AuthorizationEndpoint}?response_type=code" +
			             "&scope=openid" +
			             $"&redirect_uri={Uri.EscapeDataString(AuthorizedRedirectURI)}" +
			             $"&client_id={clientID}" +
			             $"&state={state}" +
			             $"&code_challenge={codeChallenge}" +
			             "&code_challenge_method=S256";
			
			return url;
		}

		protected override GoogleProviderToken ExtractProviderToken(Uri uri)
		{
			// https://github.com/IdentityModel/OidcClient2#processing-the-response
			var queryKeyValPairs = ParseQueryString(uri);

			// An error parameter is checked first, so a redirect with both an error and a code is
			// reported as an error.
			queryKeyValPairs.TryGetValue("error", out var error);
			if (!string.IsNullOrEmpty(error))
			{
				return new GoogleProviderToken
				{
					Error = Uri.UnescapeDataString(error),
				};
			}
			queryKeyValPairs.TryGetValue("code", out var code);
			queryKeyValPairs.TryGetValue("state", out var state);
			
			if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(state))
			{
				return new GoogleProviderToken
				{
					Error = "Malformed authorization response. " + uri.Query
				};
			}
			
			// Rejects responses whose state differs from the one sent with the latest URL.
			if (state != this.state)
			{
				return new GoogleProviderToken
				{
					Error = "Received request with invalid state (" + state + ")"
				};
			}

			// Task.Run puts the exchange on a pool thread, so its awaits never need the calling
			// thread, which stays blocked until the tokens or an exception come back.
			return Task.Run(() => PerformCodeExchange(code, codeVerifier, AuthorizedRedirectURI)).WaitAndUnwrapException();
		}
	
		protected override bool IsExpectedRedirectUri(Uri uri)
		{
			// Prefix match on the original string, so any query after the handler path still
			// counts.
			return uri != null && uri.OriginalString.StartsWith(AuthorizedRedirectURI, StringComparison.OrdinalIgnoreCase);
		}

		private async Task<GoogleProviderToken> PerformCodeExchange(string code, string codeVerifier, string redirectURI)
		{
			var googleTokenRequest = new GoogleTokenRequest(code, 
				codeVerifier, 
				redirectURI, 
				this.clientID, 
				this.clientSecret);
			
			var json = await googleTokenRequest.SendAsync(CancellationToken.None);
			
			// Missing keys leave the token fields null instead of failing.
			json.TryGetValue("access_token", out var accessToken);
			json.TryGetValue("id_token", out var idToken);

			return new GoogleProviderToken
			{
				AccessToken = accessToken,
				IdToken = idToken,
			};
		}
		
		private static Dictionary<string, string> ParseQueryString(Uri uri)
		{
			// Substring(1) drops the leading '?'. For "?code=a&state=b" the result is code a and
			// state b; a pair without '=' maps its key to null.
			return uri.Query.Substring(1).Split('&')
				.Select(q => q.Split('=')).ToDictionary(q => q.FirstOrDefault(), q => q.Skip(1).FirstOrDefault());
		}
		
		private static byte[] Sha256(string inputStirng)
		{
			// ASCII suffices because the verifier contains only base64url characters.
			var byteArr = System.Text.Encoding.ASCII.GetBytes(inputStirng);
			var sha256 = new SHA256Managed();
			return sha256.ComputeHash(byteArr);
		}
		
		private static string RandomDataBase64url(uint length)
		{
			RNGCryptoServiceProvider cryptoServiceProvider = new RNGCryptoServiceProvider();
			byte[] bytes = new byte[length];
			cryptoServiceProvider.GetBytes(bytes);
			return Base64urlencodeNoPadding(bytes);
		}
		
		private static string Base64urlencodeNoPadding(byte[] buffer)
		{
			// For example, a base64 string "ab+/==" becomes "ab-_".
			string base64 = Convert.ToBase64String(buffer);

			// Converts base64 to base64url.
			base64 = base64.Replace("+", "-");
			base64 = base64.Replace("/", "_");
			// Strips padding.
			base64 = base64.Replace("=", "");
		
			return base64;
		}
	}
}
