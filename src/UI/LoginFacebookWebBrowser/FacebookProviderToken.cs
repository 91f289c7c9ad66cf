using Sydenor.UI.OAuthProviders;

namespace Sydenor.UI.LoginFacebookWebBrowser
{
    /// <summary>
    /// Facebook token type; adds nothing to the shared OAuthProviderToken fields.
    /// </summary>
    public class FacebookProviderToken : OAuthProviderToken
	{
	}
}
