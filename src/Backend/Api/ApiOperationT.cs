/*
 * Performs one legacy REST call from request to typed result. The subclass supplies the path,
 * method and parameters. SendAsync builds a request from them and sends it through the optional
 * retry policy, carrying the user's access token when there is one. A 2xx body goes through
 * ParseJson and ParseResult; any other body goes through ParseError, IsErrorIgnored and
 * GetSpecificException. The statusCode field and the Error property are shared by all sends on one
 * instance, so two concurrent sends overwrite each other's outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// One call of the legacy REST API. The subclass gives Uri, HttpMethod and the parameters and
    /// parses the JSON result (ParseResult, or ParseResultObject / ParseResultArray).
    /// </summary>
    public abstract class ApiOperation<T>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ApiOperation<T>));

        /// <summary>
        /// Used when no timeout is given; CreateRequest applies the timeout to each request through
        /// SetTimeout.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private const string FormMediaType = "application/x-www-form-urlencoded";

        private readonly ApiManager givenApiManager;
        private readonly IRetryHttpRequestAsyncPolicy retryPolicy;
        private readonly TimeSpan timeout;
        /// <summary>
        /// Written by SendAsync once a response arrives, then read by the status checks and by
        /// GetSpecificException, so an override of that method sees the status of the current call.
        /// </summary>
        private HttpStatusCode statusCode;

        /// <param name="api">null takes the ApiManager of the container</param>
        /// <param name="retryPolicy">null sends once</param>
        protected ApiOperation(ApiManager api = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
            : this(DefaultTimeout, api, retryPolicy)
        {
        }

        protected ApiOperation(TimeSpan timeout, ApiManager api = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
        {
            this.timeout = timeout;
            givenApiManager = api;
            this.retryPolicy = retryPolicy;
        }

        /// <summary>
        /// Response bodies, cut to 1000 characters, are logged only when both debug logging and the
        /// AppConfig switch are on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugApiOperation;

        /// <summary>
        /// The ApiManager given at construction, else the container's.
        /// </summary>
        protected ApiManager apiManager => givenApiManager ?? IoC.Get<ApiManager>();

        /// <summary>
        /// Path of the endpoint under AppConfig.ApiUrl.
        /// </summary>
        protected abstract string Uri { get; }

        /// <summary>
        /// Only Post and Put send the parameters as a form body; every other method, including the
        /// default Get, puts them in the query string.
        /// </summary>
        protected virtual HttpMethod HttpMethod => HttpMethod.Get;

        /// <summary>
        /// The error of the last failed send, null after a success.
        /// </summary>
        public ApiError Error { get; private set; }

        /// <summary>
        /// throwException false gives default(T) on any failure instead of an exception.
        /// </summary>
        public Task<T> SendAsync(bool throwException)
        {
            // Sends without cancellation and turns throwException into its opposite,
            // doNotThrowException.
            return SendAsync(CancellationToken.None, !throwException);
        }

        /// <summary>
        /// Sends at once, as SendAsync(throwException) does.
        /// </summary>
        public Task<T> SendRawAsync(bool throwException)
        {
            return SendAsync(throwException);
        }

        /// <summary>
        /// Failures throw ApiNetworkException (no connection, timeout), ApiErrorException /
        /// ApiNotFoundErrorException or what GetSpecificException gives (error answer),
        /// OAuth2InvalidGrantException (the user's token was refused), ApiWrongResponseException
        /// (unreadable result) or OperationCanceledException. With doNotThrowException they give
        /// default(T), except an exception that GetSpecificException throws itself. An error that
        /// IsErrorIgnored accepts gives default(T) too.
        /// </summary>
        public async Task<T> SendAsync(CancellationToken token = default, bool doNotThrowException = false)
        {
            // Only the error-answer path sets Error again, so a network failure or a cancellation
            // leaves it null.
            Error = null;
            var api = apiManager ?? throw new InvalidOperationException("ApiManager is not registered.");
            var tokenProvider = IoC.Get<IOAuthTokenProvider>();
            // A request is authenticated only when a provider is registered and holds a user
            // token; otherwise there is no token container and the request goes out without a
            // token.
            var isAuthRequest = tokenProvider != null && tokenProvider.HasUserToken;
            // Every later step, including the cancellation filter below, uses the token returned
            // here rather than the caller's token.
            var ct = api.ProcessOperationCancellationToken(token, isAuthRequest);
            var tokenContainer = isAuthRequest ? tokenProvider.GetTokenContainer(ct) : null;

            var parameters = new Dictionary<string, string>();
            // Filled by the subclass; entries with a null value are dropped later by
            // CreateRequest.
            SetUpParameters(parameters);
            // Used only in log lines and exception texts, for example "GET " followed by Uri.
            var requestId = $"{HttpMethod} {Uri}";

            string body;
            HttpResponseMessage response = null;
            try
            {
                log.Info("Requesting API: " + requestId);
                response = await SendWithRetryAsync(api.GetHttpClient(), parameters, tokenContainer, ct).ConfigureAwait(false);
                // The token is renewed once only: the second answer is taken as it is, so a second
                // 401 reaches the Unauthorized branch below.
                if (response.StatusCode == HttpStatusCode.Unauthorized && tokenContainer != null)
                {
                    // The token was refused: renew it and send once more.
                    response.Dispose();
                    tokenContainer.InvalidateGrantToken();
                    response = await SendWithRetryAsync(api.GetHttpClient(), parameters, tokenContainer, ct).ConfigureAwait(false);
                }

                statusCode = response.StatusCode;
                // The body is read into a string inside the try, before the finally disposes the
                // response; a response without content gives a null body.
                body = response.Content == null ? null : await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                log.Info($"API: {requestId} cancelled.");
                if (doNotThrowException)
                {
                    return default;
                }

                throw;
            }
            catch (Exception e) when (e is HttpRequestException || e is TimeoutException)
            {
                log.Warn($"API: {requestId} network error: {e.Message}");
                if (doNotThrowException)
                {
                    return default;
                }

                throw new ApiNetworkException(e.Message, e);
            }
            catch (Exception e) when (e is OAuth2InvalidGrantException || e is OAuth2InvalidClientException)
            {
                log.Warn($"API: {requestId} no valid access token: {e.Message}");
                if (doNotThrowException)
                {
                    return default;
                }

                throw;
            }
            catch (Exception e)
            {
                log.Warn(e, $"API: {requestId} unknown error: {e.Message}");
                if (doNotThrowException)
                {
                    return default;
                }

                throw new ApiException("Unknown network error.", e);
            }
            finally
            {
                // Runs on every path, including the returns inside the catches; by then the body
                // is already a string.
                response?.Dispose();
            }

            if (Debug)
            {
                log.Debug($"API: {requestId} response: [{(int) statusCode}] {body.SubstringMax(1000)}");
            }

            // Any 2xx counts as success. For example, a 204 with no content gives a null body, so
            // ParseJson gives null and ParseResult gives default(T).
            if ((int) statusCode >= 200 && (int) statusCode < 300)
            {
                try
                {
                    return ParseResult(ParseJson(body));
                }
                catch (Exception e)
                {
                    log.Error(e, $"API: {requestId} result cannot be parsed: {body.SubstringMax(1000)}");
                    if (doNotThrowException)
                    {
                        return default;
                    }

                    throw new ApiWrongResponseException($"API: {requestId} result cannot be parsed: {e.Message}", e);
                }
            }

            // Reached when the answer after renewal is still 401, or when the request carried no
            // token at all; both become OAuth2InvalidGrantException.
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                log.Warn($"API: {requestId} unauthorized.");
                if (doNotThrowException)
                {
                    return default;
                }

                throw new OAuth2InvalidGrantException($"API: {requestId} unauthorized");
            }

            // A body with no JSON object holding "code" falls back to the HTTP status. For
            // example, a 503 with an HTML page gives Code 503 and Message "ServiceUnavailable".
            var error = ParseError(body) ?? new ApiError { Code = (int) statusCode, Message = statusCode.ToString() };
            Error = error;
            // Error stays set even when the error is ignored, so a caller can tell an ignored
            // error from a genuine null result by checking Error.
            if (IsErrorIgnored(error))
            {
                log.Info($"API: {requestId} ignored error: {error}");
                return default;
            }

            // May throw by itself, which gets past doNotThrowException.
            var exception = GetSpecificException(error);
            log.Warn($"API: {requestId} status: {(int) statusCode}, error: {error}");
            if (doNotThrowException)
            {
                return default;
            }

            throw exception;
        }

        protected virtual void SetUpParameters(IDictionary<string, string> p)
        {
        }

        /// <summary>
        /// json is what fastJSON.JSON.Parse gives for the body (null for an empty body). Objects go
        /// to ParseResultObject, arrays to ParseResultArray, plain values are converted to T.
        /// </summary>
        protected virtual T ParseResult(object json)
        {
            // Null is checked first, so for T = int an empty body gives 0 without trying a
            // conversion. The case for T itself returns a string unchanged when T is string.
            switch (json)
            {
                case null:
                    return default;
                case IDictionary<string, object> jsonObject:
                    return ParseResultObject(jsonObject);
                case IList<object> jsonArray:
                    return ParseResultArray(jsonArray);
                case T value:
                    return value;
                default:
                    // Nullable.GetUnderlyingType lets T = int? convert through int, because
                    // Convert.ChangeType cannot target a Nullable type. For example, a JSON number
                    // 5 arrives as a long and becomes 5. A value that cannot convert throws, which
                    // SendAsync reports as ApiWrongResponseException.
                    return (T) Convert.ChangeType(json, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// An operation that gets an object but does not override this fails here; SendAsync
        /// catches the NotSupportedException and reports it as ApiWrongResponseException, like any
        /// other parse failure.
        /// </summary>
        protected virtual T ParseResultObject(IDictionary<string, object> json)
        {
            throw new NotSupportedException($"{GetType().Name} does not expect a JSON object result.");
        }

        protected virtual T ParseResultArray(IList<object> json)
        {
            throw new NotSupportedException($"{GetType().Name} does not expect a JSON array result.");
        }

        /// <summary>
        /// The exception for an error answer; 404 gives ApiNotFoundErrorException.
        /// </summary>
        protected virtual ApiErrorException GetSpecificException(ApiError error)
        {
            // Reads the statusCode field, so the choice reflects the send in progress only when
            // called from SendAsync.
            return statusCode == HttpStatusCode.NotFound ? new ApiNotFoundErrorException(error) : new ApiErrorException(error);
        }

        /// <summary>
        /// True makes SendAsync give default(T) for this error without failing.
        /// </summary>
        protected virtual bool IsErrorIgnored(ApiError error)
        {
            return false;
        }

        private async Task<HttpResponseMessage> SendWithRetryAsync(HttpClient client, IDictionary<string, string> parameters, IOAuthTokenContainer tokenContainer, CancellationToken ct)
        {
            // t is supplied by the retry policy for each attempt; without a policy it is ct.
            Func<CancellationToken, Task<HttpResponseMessage>> send = async t =>
            {
                // A fresh request for each attempt: a sent request cannot be sent again.
                using (var request = CreateRequest(parameters))
                {
                    if (tokenContainer != null)
                    {
                        // The access token is asked for again on every attempt, so the resend that
                        // follows InvalidateGrantToken asks after the invalidation.
                        request.SetJwtToken(await tokenContainer.GetAccessTokenAsync().ConfigureAwait(false));
                    }

                    // ResponseContentRead completes only once the body is buffered, so the later
                    // ReadAsStringAsync reads from memory.
                    return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, t).ConfigureAwait(false);
                }
            };

            // When there is no policy, or IsNeed is false, exactly one attempt is made.
            if (retryPolicy != null && retryPolicy.IsNeed)
            {
                return await retryPolicy.SendRequest(send, ct).ConfigureAwait(false);
            }

            return await send(ct).ConfigureAwait(false);
        }

        private HttpRequestMessage CreateRequest(IDictionary<string, string> parameters)
        {
            var method = HttpMethod;
            // Keys and values are URL-encoded and null values are dropped; for example, parameters
            // page = "2" and q = null give "page=2".
            var query = string.Join("&", parameters
                .Where(p => p.Value != null)
                .Select(p => HttpUtils.UrlEncode(p.Key) + "=" + HttpUtils.UrlEncode(p.Value)));
            // The same encoded string serves either as the query or as the form body, never as
            // both.
            var sendsBody = method == HttpMethod.Post || method == HttpMethod.Put;

            var uriBuilder = new UriBuilder(HttpUtils.CreateEndpointUri(AppConfig.ApiUrl, Uri));
            if (!sendsBody && query.Length > 0)
            {
                // Setting Query replaces any query that the endpoint URI already had; an empty
                // parameter string leaves that query untouched.
                uriBuilder.Query = query;
            }

            var request = new HttpRequestMessage(method, uriBuilder.Uri);
            if (sendsBody)
            {
                // Post and Put always get a form body, an empty one when there are no parameters.
                request.Content = new StringContent(query, Encoding.UTF8, FormMediaType);
            }

            HttpUtils.AddRequestMessageHeaderAcceptJson(request);
            request.SetTimeout(timeout);
            return request;
        }

        private static object ParseJson(string body)
        {
            // A whitespace-only body counts as empty and gives null instead of failing inside
            // JSON.Parse.
            return string.IsNullOrWhiteSpace(body) ? null : JSON.Parse(body);
        }

        private static ApiError ParseError(string body)
        {
            try
            {
                var json = ParseJson(body) as IDictionary<string, object>;
                // An array, a plain value or an object without "code" is not an error object;
                // SendAsync then builds the error from the HTTP status.
                if (json == null || !json.ContainsKey("code"))
                {
                    return null;
                }

                // Code may arrive as a number or as numeric text, for example 42 or "42", because
                // Convert.ToInt32 accepts both; a missing message leaves Message null.
                return new ApiError
                {
                    Code = Convert.ToInt32(json["code"], CultureInfo.InvariantCulture),
                    Message = json.TryGetValue("message", out var message) ? message?.ToString() : null
                };
            }
            catch (Exception e)
            {
                // A body that is not JSON, or a code that does not convert, is logged and treated
                // as having no error object.
                log.Warn(e, "API error answer is not a JSON error: " + body.SubstringMax(1000));
                return null;
            }
        }
    }
}
