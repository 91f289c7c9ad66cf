/*
 * Common base for OAuth2 token requests: it POSTs to the access-token path on the configured API
 * URL, asks for JSON, and turns the reply into an OAuth2Token. Subclasses supply only the form
 * body in their constructors. Every failure, whether a non-OK status, a missing body, unparseable
 * JSON, cancellation during the read, a wrong token type or an empty access token, is logged as a
 * warning and returns null instead of throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AiUnity.NLog.Core;
using fastJSON;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Login.ApiOperations {
    public abstract class BaseTokenOperation : BaseHttpApiOperation<OAuth2Token>  {

        private static readonly NLogger log = SydenorLogger.GetLogger();
        protected const string ClientSecret = "CLIENT_SECRET_PLACEHOLDER";
        protected const string AccessTokenUri = "oauth2/access-token";
        protected const string Scope = "login";

        /// <summary>
        /// ResponseContentRead buffers the whole body before ParseResponseAsync runs.
        /// </summary>
        protected BaseTokenOperation(CancellationToken cancellationToken = default) :
                    base(HttpMethod.Post, AppConfig.ApiUrl, AccessTokenUri, HttpCompletionOption.ResponseContentRead, cancellationToken: cancellationToken) {

            AcceptJsonAsResponse = true;
        }

        /// <summary>
        /// Hands the base SendAsync a delegate that sends through the caller's HttpClient, building
        /// a fresh request with CreateRequest each time the delegate runs.
        /// </summary>
        public async Task<OAuth2Token> SendDirectlyAsync(HttpClient client) {
            return await SendAsync(() => client.SendAsync(CreateRequest()));
        }

        protected override async Task<OAuth2Token> ParseResponseAsync(HttpResponseMessage response) {

            if (response.StatusCode != HttpStatusCode.OK || response.Content == null) {
                log.Warn($"API: {GetRequestId()} request failed: Status:{response.StatusCode} Reason:{response.ReasonPhrase} ContentNull:{response.Content == null}");
                return null;
            }

            string content = null;
            System.Collections.Generic.IDictionary<string, object> data;
            try {
                content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A cancellation thrown here is caught just below, so a cancelled read returns
                // null just like invalid JSON does.
                CancellationToken.ThrowIfCancellationRequested();
                // A reply that parses to anything other than a JSON object leaves data null.
                data = fastJSON.JSON.Parse(content) as System.Collections.Generic.IDictionary<string, object>;
            }
            catch (Exception e) {
                log.Warn(e, $"API: {GetRequestId()} not a JSON response: [{response.StatusCode}] {StringUtils.SubstringMax(content, 1000)}");
                // The response is disposed here only on this failure path.
                response.Dispose();
                return null;
            }

            var type = JsonConvertor.GetString(data, "token_type", null);
            // The comparison ignores case, so "bearer" is accepted, while a missing token_type is
            // rejected.
            if (!"Bearer".Equals(type, StringComparison.OrdinalIgnoreCase)) {
                log.Warn("API: " + GetRequestId() + " unknown token_type: " + type);
                return null;
            }

            var accessToken = JsonConvertor.GetString(data, "access_token", null);
            if (string.IsNullOrEmpty(accessToken)) {
                log.Warn("API: " + GetRequestId() + " no access_token returned.");
                return null;
            }

            // RefreshToken stays null when the server sends none.
            OAuth2Token token = new OAuth2Token {
                AccessToken = accessToken,
                RefreshToken = JsonConvertor.GetString(data, "refresh_token", null)
            };
            return token;
        }
    }
}
