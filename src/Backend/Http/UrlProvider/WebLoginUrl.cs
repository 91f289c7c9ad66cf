using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// Links into the web sites that sign the browser in as the app's user: the site's page
    /// "auth/app-login" takes the user's current access token and the path to go to,
    /// e.g. https://site/auth/app-login?token=ACCESS_TOKEN&amp;redirect=%2Fsubscription%2Fcheckout
    /// </summary>
    internal static class WebLoginUrl
    {
        private const string LoginPath = "auth/app-login";

        public static async Task<Uri> CreateAsync(IOAuthTokenProvider tokenProvider, Uri site, string path)
        {
            if (tokenProvider == null || !tokenProvider.HasUserToken)
            {
                throw new ApiException("No signed-in user for an authenticated link");
            }

            var token = await tokenProvider.GetAccessTokenAsync(CancellationToken.None).ConfigureAwait(false);
            if (string.IsNullOrEmpty(token))
            {
                throw new ApiException("No access token for an authenticated link");
            }

            var query = "token=" + HttpUtils.UrlEncode(token) + "&redirect=" + HttpUtils.UrlEncode("/" + path.TrimStart('/'));
            return new UriBuilder(HttpUtils.CreateEndpointUri(site, LoginPath)) { Query = query }.Uri;
        }
    }
}
