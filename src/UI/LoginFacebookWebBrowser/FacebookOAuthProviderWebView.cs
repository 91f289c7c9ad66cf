/*
 * Facebook web login using the token-in-fragment flow. These overrides give the shared
 * OAuthProviderWebView the dialog URL, the test for the final redirect, and the parsing of the
 * token or error out of the URL fragment. InitRequestParams has to be called with the app id
 * before any URL can be built.
 */
using System;
using System.Net;
using Sydenor.UI.OAuthProviders;

namespace Sydenor.UI.LoginFacebookWebBrowser
{
	public class FacebookOAuthProviderWebView : OAuthProviderWebView<FacebookProviderToken>
	{
		#region fields

		/// <summary>
		/// Only the host and path of this address are compared when matching redirects.
		/// </summary>
		private const string RedirectUri = "https://login.example/oauthrequest/facebook";
        private const string CookieDomain = ".facebook.com";
		private string appId;
		private Uri redirectUri;

		/// <summary>
		/// The base class receives Facebook's cookie domain through this override.
		/// </summary>
		protected override string CookieDomainToClean => CookieDomain;

		#endregion

		public void InitRequestParams(string applicationId)
		{
			appId = applicationId;
			
			redirectUri = new Uri(RedirectUri);
			
			// The request starts now only when the browser is ready and the first cookie cleanup
			// is done. Otherwise this call just stores the app id and redirect.
			if (Browser.IsReady && CookieInitialCleanUpDone)
			{
				InitRequestParams();
			}
		}

		protected override string BuildRequestedLoginUrl()
		{
			if (string.IsNullOrEmpty(appId))
			{
				// Without an app id there is no URL to build, so null is returned.
				return null;
			}

			// The comma is encoded, giving "public_profile%2Cemail".
			string permissions = WebUtility.UrlEncode("public_profile,email");

			string url =
				$"https://www.facebook.com/dialog/oauth?client_id={appId}&redirect_uri={redirectUri}" +
				$"&response_type=token%2Cgranted_scopes&scope={permissions}&display=popup";
			return url;
		}

		protected override FacebookProviderToken ExtractProviderToken(Uri uri)
		{
			// Got to the redirect uri
			var urlFragmentSplitted = uri.Fragment.Trim(char.Parse("#")).Split(char.Parse("&"));
			// A fragment such as "#access_token=abc&expires_in=60" yields AccessToken "abc". Keys
			// other than these four are ignored. The access token is stored as it arrives, while
			// the error fields are URL-decoded.
			FacebookProviderToken result = new FacebookProviderToken();
			foreach (string fragment in urlFragmentSplitted)
			{
				var fragmentPair = fragment.Split(char.Parse("="));
				switch (fragmentPair[0])
				{
					case "access_token":
						result.AccessToken = fragmentPair[1];
						break;

					case "error":
						result.Error = WebUtility.UrlDecode(fragmentPair[1]);
						break;

					case "error_reason":
						result.ErrorReason = WebUtility.UrlDecode(fragmentPair[1]);
						break;

					case "error_description":
						result.ErrorDescription = WebUtility.UrlDecode(fragmentPair[1]);
						break;
				}
			}

			return result;
		}

		protected override bool IsExpectedRedirectUri(Uri uri)
		{
			// Case-insensitive match on host and path, ignoring scheme and query. A non-empty
			// fragment is required because the result is carried there.
			return uri.AbsolutePath.Equals(redirectUri.AbsolutePath, StringComparison.OrdinalIgnoreCase) &&
			       uri.Host.Equals(redirectUri.Host, StringComparison.OrdinalIgnoreCase) &&
			       !string.IsNullOrEmpty(uri.Fragment);
		}
	}
}
