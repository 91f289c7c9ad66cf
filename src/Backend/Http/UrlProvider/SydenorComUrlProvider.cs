/*
 * Builds links into the web site from a fixed set of page kinds. Each enum value maps to a
 * relative path template, any arguments are filled into its {0}-style slots, and the result is
 * joined onto the site root read from configuration. Public links come back at once as a Uri.
 * Authenticated links are handed, with the injected token provider, to WebLoginUrl, so they are
 * produced asynchronously and share the same path table logic.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// URLs of the web site (AppConfig.SydenorComUrl). Authenticated ones sign the browser in
    /// (see WebLoginUrl) and throw when there is no signed-in user, so callers fall back to the
    /// public page.
    /// </summary>
    [UsedImplicitly]
    public class SydenorComUrlProvider
    {
        private readonly IOAuthTokenProvider oAuthTokenProvider;

        public SydenorComUrlProvider(IOAuthTokenProvider oAuthTokenProvider)
        {
            this.oAuthTokenProvider = oAuthTokenProvider;
        }

        public Uri GetPublicUrl(SydenorComPublicUrl url, params object[] args)
        {
            return HttpUtils.CreateEndpointUri(SiteUri, Format(GetPath(url), args));
        }

        public Task<Uri> GetAuthenticatedUrl(SydenorComAuthenticatedUrl url, params object[] args)
        {
            return WebLoginUrl.CreateAsync(oAuthTokenProvider, SiteUri, Format(GetPath(url), args));
        }

        /// <summary>
        /// Read from configuration on every access, so a changed AppConfig.SydenorComUrl applies to
        /// the next link; a malformed value throws UriFormatException here rather than at startup.
        /// </summary>
        private static Uri SiteUri => new Uri(AppConfig.SydenorComUrl);

        /// <summary>
        /// An enum value without a case, such as a newly added one, throws
        /// ArgumentOutOfRangeException, so every new public page kind needs its path here.
        /// </summary>
        private static string GetPath(SydenorComPublicUrl url)
        {
            switch (url)
            {
                case SydenorComPublicUrl.PasswordReset:
                    return "password-reset";
                case SydenorComPublicUrl.SubscriptionCheckout:
                    return "subscription/checkout";
                case SydenorComPublicUrl.DeactivateAccount:
                    return "account/deactivate";
                case SydenorComPublicUrl.ChallengeDetails:
                    return "challenges/{0}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(url), url, null);
            }
        }

        /// <summary>
        /// Kept apart from the public map, so a page offered both ways (checkout, deactivate,
        /// challenge details) must be added to both switches with the same path.
        /// </summary>
        private static string GetPath(SydenorComAuthenticatedUrl url)
        {
            switch (url)
            {
                case SydenorComAuthenticatedUrl.SubscriptionCheckout:
                    return "subscription/checkout";
                case SydenorComAuthenticatedUrl.ConnectedApps:
                    return "account/connected-apps";
                case SydenorComAuthenticatedUrl.DeactivateAccount:
                    return "account/deactivate";
                case SydenorComAuthenticatedUrl.ChallengeDetails:
                    return "challenges/{0}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(url), url, null);
            }
        }

        /// <summary>
        /// With no arguments the template is returned as is, so challenges/{0} keeps its braces;
        /// otherwise each argument becomes invariant-culture text and goes through
        /// HttpUtils.UrlEncode before substitution, e.g. ChallengeDetails with 1234.5 gives
        /// challenges/1234.5 under any device locale, never challenges/1234,5.
        /// </summary>
        private static string Format(string path, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return path;
            }

            var escaped = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                escaped[i] = HttpUtils.UrlEncode(Convert.ToString(args[i], CultureInfo.InvariantCulture));
            }

            // Surplus arguments are ignored, while a template slot with no matching argument makes
            // string.Format throw FormatException.
            return string.Format(CultureInfo.InvariantCulture, path, escaped);
        }
    }
}
