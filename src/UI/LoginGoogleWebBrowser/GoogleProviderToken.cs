using Sydenor.UI.OAuthProviders;

namespace Sydenor.UI.LoginGoogleWebBrowser
{
	/// <summary>
	/// Google token type that adds the OpenID id_token.
	/// </summary>
	public class GoogleProviderToken : OAuthProviderToken
	{
		/// <summary>
		/// Filled from "id_token" in the code exchange response.
		/// </summary>
		public string IdToken { get; set; }
	}
}
