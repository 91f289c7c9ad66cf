/*
 * Helpers for OAuth2 bearer authentication: setting the Authorization header, recognising an
 * invalid-token 401 reply, and fetching a token by username and password. The token request is a
 * GetAccessTokenOperation sent directly on the given HttpClient. OAuth2Token holds the access and
 * refresh tokens plus a local expiry time set when the object is created.
 */
namespace Sydenor.Backend.Api.OAuth2 {
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using JetBrains.Annotations;
    using Backend.Http;
    using Backend.Login.ApiOperations;
    using Backend.Settings;
    using Backend.Utils;
    using AiUnity.NLog.Core;
    using System.Net;
    using Common;
    using PeldaRia.Logging;

    public static class OAuth2Operations {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static void SetBearerToken(HttpRequestMessage request, string token) {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        public static async Task<bool> IsResponseInvalidToken(HttpResponseMessage response) {
            // Returns true only for a 401 whose body contains the quoted text "invalid_token"; any
            // other 401 returns false. The status is checked first, so the body is read only for
            // 401 replies.
            return response.StatusCode == HttpStatusCode.Unauthorized &&
                   response.Content != null && (await response.Content.ReadAsStringAsync().ConfigureAwait(false))?.Contains("\"invalid_token\"") == true;
        }

        public static Task<OAuth2Token> GetTokenPasswordAsync(HttpClient http, OAuth2Config config, string username, string password) {
            // Empty strings count as missing and throw ArgumentNullException too.
            if (string.IsNullOrEmpty(username)) throw new ArgumentNullException(nameof(username));
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException(nameof(password));

            GetAccessTokenOperation apiOp = new GetAccessTokenOperation(username, password, config);

            return apiOp.SendDirectlyAsync(http);
        }
    }

    public class OAuth2Token {
        public string AccessToken;
        public string RefreshToken;

        /// <summary>
        /// The expiry is set locally when the object is created, not taken from the server: one
        /// hour ahead, or one minute when AlwaysRefreshToken is set.
        /// </summary>
        public DateTime ExpiredAt =
            AppConfig.AlwaysRefreshToken ? DateTimeUtils.Now.AddMinutes(1) : DateTimeUtils.Now.AddHours(1);

        /// <summary>
        /// The comparison is inclusive, so a token whose expiry equals the current time already
        /// counts as expired.
        /// </summary>
        public bool IsExpiredNow() => ExpiredAt <= DateTimeUtils.Now;

        public bool IsAccessTokenValid() {
            return !string.IsNullOrEmpty(AccessToken);
        }

        public bool IsRefreshTokenValid() {
            return !string.IsNullOrEmpty(RefreshToken);
        }
    }
}
