/*
 * Builds, sends and parses HTTP API operations. Each operation holds a method, a URI, query
 * parameters, an optional body setup and a retry policy, and turns them into a fresh
 * HttpRequestMessage for every send. The request goes out either through an HttpRequestManager
 * queue or directly through an HttpClient. Every path ends in the protected SendAsync, which
 * validates the response, maps OAuth2 error bodies to typed exceptions, parses the JSON body into
 * T and disposes the response. Gateway subclasses fix the host to the configured gateway URL. The
 * authenticated subclass attaches a token container to each created request and, on an invalid
 * grant, invalidates the grant token and sends once more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
   /// <summary>
   /// Filled by ParseResponseAsync from the response and content headers; a property stays null
   /// when its header is absent.
   /// </summary>
   public class ApiOperationResponseMetadata
   {
      public string ETag { get; set; }

      public DateTimeOffset? LastModified { get; set; }

      public long? ContentSize { get; set; }
   }

   /// <summary>
   /// The host is always AppConfig.ApiGatewayUrl; endpointPath is joined to it by
   /// HttpUtils.CreateEndpointUri in the base constructor chain.
   /// </summary>
   public abstract class BaseApiGatewayOperation<T> : BaseHttpApiOperation<T>
   {
      protected BaseApiGatewayOperation(HttpMethod method, string endpointPath, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = new CancellationToken())
        : base(method, AppConfig.ApiGatewayUrl, endpointPath, completionOption, retryPolicy, cancellationToken)
      {
      }
   }

   public class BaseAuthApiGatewayOperation<T> : BaseApiGatewayOperation<T>, IAuthApiGatewayOperation, IHttpApiOperation
   {
      /// <summary>
      /// Stays null until SetAuthToken or GetAuthHttpOperation is called; while it is null, an
      /// invalid-grant failure is rethrown without a retry.
      /// </summary>
      private IOAuthTokenContainer oAuthTokenContainer;

      protected BaseAuthApiGatewayOperation(HttpMethod method, string endpointPath, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = new CancellationToken())
        : base(method, endpointPath, completionOption, retryPolicy, cancellationToken)
      {
      }

      /// <summary>
      /// Shorthand that keeps the default completion option and passes a null retry policy, so the
      /// base class builds its default policy.
      /// </summary>
      protected BaseAuthApiGatewayOperation(HttpMethod method, string endpointPath, CancellationToken cancellationToken = new CancellationToken())
        : this(method, endpointPath, HttpCompletionOption.ResponseContentRead, (IRetryHttpRequestAsyncPolicy) null, cancellationToken)
      {
      }

      public void SetAuthToken(IOAuthTokenContainer token)
      {
         this.oAuthTokenContainer = token;
      }

      public override IHttpRequestOperation CreateOperation()
      {
         IHttpRequestOperation httpRequestOperation = base.CreateOperation();
         // Copied onto every request operation so the manager can authorise it; this may be null
         // if no token was set.
         httpRequestOperation.TokenContainer = this.oAuthTokenContainer;
         return httpRequestOperation;
      }

      /// <summary>
      /// The cast to IAuthApiGatewayOperation selects the manager overload for authenticated
      /// operations. On the first OAuth2InvalidGrantException the grant token is invalidated and
      /// the same operation is queued again. The second send sits outside the try, so a repeated
      /// invalid grant, or any other failure, reaches the caller.
      /// </summary>
      public override async Task<T> SendAsync(HttpRequestManager requestManager, QueueId queueId)
      {
         T obj;
         try
         {
            obj = await this.SendAsync(() => requestManager.AddOperation((IAuthApiGatewayOperation) this, queueId));
         }
         catch (OAuth2InvalidGrantException ex)
         {
            // With no container there is nothing to invalidate, so the original exception
            // propagates unchanged.
            if (this.oAuthTokenContainer == null)
               throw;
            else
               this.oAuthTokenContainer.InvalidateGrantToken();
            obj = await this.SendAsync(() => requestManager.AddOperation((IAuthApiGatewayOperation) this, queueId));
         }
         return obj;
      }

      /// <summary>
      /// The token is stored before CreateOperation runs, so the returned operation carries this
      /// token.
      /// </summary>
      public IHttpRequestOperation GetAuthHttpOperation(IOAuthTokenContainer token)
      {
         this.SetAuthToken(token);
         return this.CreateOperation();
      }
   }

   public class BasicApiGatewayOperation : BaseApiGatewayOperation<bool>
   {
      public BasicApiGatewayOperation(HttpMethod method, string endpointPath, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = new CancellationToken())
        : base(method, endpointPath, completionOption, retryPolicy, cancellationToken)
      {
      }

      /// <summary>
      /// Returns true for a 2xx status and false otherwise, without reading the body. With the base
      /// ValidateResponse, a non-success status throws before parsing, so false is returned only
      /// for a null response or when validation is overridden.
      /// </summary>
      protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
      {
         if (response == null || !response.IsSuccessStatusCode)
            return Task.FromResult<bool>(false);
         return Task.FromResult<bool>(true);
      }
   }

   /// <summary>
   /// Takes a complete Uri instead of host plus path, always uses GET and does not involve the
   /// gateway URL.
   /// </summary>
   public abstract class BaseCdnOperation<T> : BaseHttpApiOperation<T>
   {
      protected BaseCdnOperation(Uri uri, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = new CancellationToken())
        : base(HttpMethod.Get, uri, completionOption, retryPolicy, cancellationToken)
      {
      }
   }

   public abstract class BaseHttpApiOperation<T> : IHttpApiOperation
   {
      private const string QueryTemplate = "{0}={1}";
      private static readonly NLogger log = SydenorLogger.GetLogger();
      /// <summary>
      /// Used by CreateRequest whenever Timeout is null.
      /// </summary>
      private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30.0);
      private readonly HttpCompletionOption completionOption;
      private readonly HttpMethod method;
      private readonly Uri uri;
      private IApiGatewayOperationContentSetup contentSetup;
      /// <summary>
      /// Replaced by SetCancellationToken only while it still equals CancellationToken.None.
      /// </summary>
      protected CancellationToken CancellationToken;

      /// <summary>
      /// Passes a null retry policy, so the default policy is built below.
      /// </summary>
      protected BaseHttpApiOperation(HttpMethod method, Uri endpointHost, string endpointPath, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = new CancellationToken())
        : this(method, endpointHost, endpointPath, completionOption, (IRetryHttpRequestAsyncPolicy) null, cancellationToken)
      {
      }

      protected BaseHttpApiOperation(HttpMethod method, Uri endpointHost, string endpointPath, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = new CancellationToken())
        : this(method, HttpUtils.CreateEndpointUri(endpointHost, endpointPath), completionOption, retryPolicy, cancellationToken)
      {
      }

      protected BaseHttpApiOperation(HttpMethod method, Uri uri, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = new CancellationToken())
      {
         this.method = method;
         this.uri = uri;
         this.completionOption = completionOption;
         // A default policy is built when none is given, so RetryPolicy is never null;
         // SendAsync(HttpClient) checks its IsNeed flag to decide whether to retry.
         this.RetryPolicy = retryPolicy ?? (IRetryHttpRequestAsyncPolicy) new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(1, 0).Build();
         this.CancellationToken = cancellationToken;
         this.QueryParams = new Dictionary<string, string>();
         // JSON is requested by default; set this to false to leave out the Accept header.
         this.AcceptJsonAsResponse = true;
      }

      /// <summary>
      /// Extra debug logging needs both the logger's debug level and the AppConfig switch.
      /// </summary>
      private static bool Debug
      {
         get
         {
            if (BaseHttpApiOperation<T>.log.IsDebugEnabled)
               return AppConfig.DebugApiOperation;
            return false;
         }
      }

      /// <summary>
      /// Returns a new builder on each call, so changes to it never alter the stored uri.
      /// </summary>
      protected UriBuilder GetUriBuilder()
      {
         return new UriBuilder(this.uri);
      }

      public TimeSpan? Timeout { get; set; }

      public string JwtToken { get; set; }

      public bool AcceptJsonAsResponse { get; set; }

      public ApiOperationResponseMetadata ResponseMetadata { get; private set; }

      public Dictionary<string, string> QueryParams { get; }

      /// <summary>
      /// An empty or null name throws. Dictionary.Add throws ArgumentException on a duplicate name.
      /// A null value is stored as null.
      /// </summary>
      public void AppendQueryParam(string paramName, string paramValue)
      {
         if (string.IsNullOrEmpty(paramName))
            throw new ArgumentNullException(nameof(paramName));
         this.QueryParams.Add(paramName, paramValue);
      }

      public void AppendQueryParam(string paramName, DateTime? paramValue)
      {
         // Uses the round-trip "o" format with the invariant culture, so the value keeps
         // fractional seconds and offset or kind information; a null value is stored as null.
         this.AppendQueryParam(paramName, paramValue.HasValue ? paramValue.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture) : null);
      }

      public void AppendQueryParam(string paramName, int? paramValue)
      {
         // The invariant culture keeps digits and the minus sign independent of the device locale,
         // so -1500 is always "-1500".
         this.AppendQueryParam(paramName, paramValue.HasValue ? paramValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null);
      }

      public void AppendQueryParam(string paramName, long? paramValue)
      {
         this.AppendQueryParam(paramName, paramValue.HasValue ? paramValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null);
      }

      public void SetJsonBody(object body)
      {
         // Serialises the object with fastJSON, then uses the string overload, which sets the
         // media type to application/json.
         this.SetJsonBody(fastJSON.JSON.ToJSON(body));
      }

      public void SetJsonPayloadBody(string payload)
      {
         // The payload is inserted as-is between the quotes, so "abc" produces {"payload": "abc"}.
         this.SetJsonBody("{\"payload\": \"" + payload + "\"}");
      }

      public void SetJsonBody(string jsonString)
      {
         this.SetStringBody(jsonString, "application/json");
      }

      /// <summary>
      /// Each body setter replaces contentSetup, so the last call wins. The setup is stored instead
      /// of built HttpContent because CreateRequest needs new content for every request it makes.
      /// </summary>
      public void SetMultipartFormDataBody(string name, string content, Func<string, string> onCreationContentAction = null)
      {
         this.contentSetup = (IApiGatewayOperationContentSetup) new MultipartFormDataContentSetup(name, content, onCreationContentAction);
      }

      public void SetStringBody(string stringValue, string mediaType)
      {
         this.contentSetup = (IApiGatewayOperationContentSetup) new ApiGatewayOperationStringContentSetup(stringValue, System.Text.Encoding.UTF8, mediaType);
      }

      /// <summary>
      /// Each key and value is URL-encoded by ConvertToQueryString and joined with '&amp;' into an
      /// application/x-www-form-urlencoded body.
      /// </summary>
      public void SetUrlFormBody(IDictionary<string, string> qParams)
      {
         this.SetStringBody(this.ConvertToQueryString(qParams), "application/x-www-form-urlencoded");
      }

      /// <summary>
      /// Always throws. Codes and descriptions are compared without regard to case. invalid_client
      /// maps to OAuth2InvalidClientException. invalid_grant with PASSWORD_RESET_REQUIRED maps to
      /// an invalid-grant exception with the flag set to true. Four account-specific descriptions
      /// become an OAuth2ErrorException whose Code is that description. Any other invalid_grant
      /// gives the flag false. Any other code is wrapped in OAuth2ErrorException together with the
      /// reason phrase.
      /// </summary>
      private void OAuth2ErrorHandling(HttpResponseMessage response, OAuth2Error error)
      {
         if ("invalid_client".Equals(error.Code, StringComparison.InvariantCultureIgnoreCase))
            throw new OAuth2InvalidClientException(error.Description ?? response.ReasonPhrase);
         if ("invalid_grant".Equals(error.Code, StringComparison.InvariantCultureIgnoreCase))
         {
            if ("PASSWORD_RESET_REQUIRED".Equals(error.Description, StringComparison.InvariantCultureIgnoreCase))
               throw new OAuth2InvalidGrantException(error.Description ?? response.ReasonPhrase, true);
            if ("EMAIL_NOT_FOUND".Equals(error.Description, StringComparison.InvariantCultureIgnoreCase) || "INVALID_PASSWORD".Equals(error.Description, StringComparison.InvariantCultureIgnoreCase) || ("USER_DISABLED".Equals(error.Description, StringComparison.InvariantCultureIgnoreCase) || "TOO_MANY_ATTEMPTS_TRY_LATER".Equals(error.Description, StringComparison.InvariantCultureIgnoreCase)))
               throw new OAuth2ErrorException(new OAuth2Error()
               {
                  Code = error.Description
               });
            throw new OAuth2InvalidGrantException(error.Description ?? response.ReasonPhrase, false);
         }
         throw new OAuth2ErrorException(error, response.ReasonPhrase);
      }

      /// <summary>
      /// A 401 always throws, either from the empty-body branch or from OAuth2ErrorHandling. A 400
      /// throws only when its body parses as an OAuth2 error; otherwise the method returns, and
      /// ValidateResponse raises the generic status error. Any other status passes through.
      /// </summary>
      protected async Task UnauthorizedResponseHandling(HttpResponseMessage response)
      {
         if (response.StatusCode == HttpStatusCode.Unauthorized)
         {
            OAuth2Error oauth2Error = this.TryToParseOAuth2Error(response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            if (oauth2Error == null)
               throw new OAuth2InvalidGrantException(response.ReasonPhrase, false);
            this.OAuth2ErrorHandling(response, oauth2Error);
         }
         if (response.StatusCode != HttpStatusCode.BadRequest)
            return;
         OAuth2Error oauth2Error1 = this.TryToParseOAuth2Error(response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false));
         if (oauth2Error1 == null)
            return;
         this.OAuth2ErrorHandling(response, oauth2Error1);
      }

      /// <summary>
      /// Returns null for an empty body or for a body that fastJSON cannot parse; a parse failure
      /// is logged with at most 1000 characters of the body.
      /// </summary>
      private OAuth2Error TryToParseOAuth2Error(string content)
      {
         try
         {
            if (!string.IsNullOrEmpty(content))
               return fastJSON.JSON.ToObject<OAuth2Error>(content);
         }
         catch (Exception ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " not a JSON response: " + StringUtils.SubstringMax(content, 1000));
         }
         return (OAuth2Error) null;
      }

      /// <summary>
      /// The order matters: the null check comes first, then the OAuth2 mapping, so token errors
      /// surface as typed exceptions before the generic non-success check.
      /// </summary>
      protected virtual async Task ValidateResponse(HttpResponseMessage response)
      {
         if (response == null)
            throw new ApiWrongResponseException("Request return empty response");
         await this.UnauthorizedResponseHandling(response);
         if (!response.IsSuccessStatusCode)
         {
            ApiError apiError = await this.TryToParseErrorMessage(response.Content);
            // Checked after the error body is read, so a cancelled request surfaces as
            // OperationCanceledException instead of an API status error.
            this.CancellationToken.ThrowIfCancellationRequested();
            throw new ApiWrongResponseException("API: " + this.GetRequestId() + " status: " + string.Format("{0}, {1}", response.StatusCode, apiError?.Message ?? "unexpected error"));
         }
      }

      /// <summary>
      /// Returns null for empty or non-JSON content. A null content throws inside the try and also
      /// ends as null after the warning is logged.
      /// </summary>
      protected virtual async Task<ApiError> TryToParseErrorMessage(HttpContent content)
      {
         string stringContent = null;
         try
         {
            stringContent = await content.ReadAsStringAsync();
            if (!string.IsNullOrEmpty(stringContent))
               return fastJSON.JSON.ToObject<ApiError>(stringContent);
         }
         catch (Exception ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " not a JSON response: " + StringUtils.SubstringMax(stringContent, 1000));
         }
         return (ApiError) null;
      }

      /// <summary>
      /// Sends and validates the request. On validation or OAuth2 failures it disposes the response
      /// before rethrowing, so the caller never receives it. Network, cancellation and timeout
      /// exceptions are logged and rethrown unchanged. Any other exception is wrapped in
      /// ApiException with the original as the inner exception.
      /// </summary>
      private async Task<HttpResponseMessage> SendInternalAsync(Func<Task<HttpResponseMessage>> sendTaskCreateFnc)
      {
         HttpResponseMessage response = null;
         HttpResponseMessage httpResponseMessage;
         try
         {
            BaseHttpApiOperation<T>.log.Info("Requesting Gateway API: " + this.GetRequestId());
            response = await sendTaskCreateFnc();
            await this.ValidateResponse(response);
            if (BaseHttpApiOperation<T>.Debug)
               BaseHttpApiOperation<T>.log.Debug(string.Format("API: {0} response: [{1}]", this.GetRequestId(), response.StatusCode));
            httpResponseMessage = response;
         }
         catch (HttpRequestException ex)
         {
            if (BaseHttpApiOperation<T>.Debug)
               BaseHttpApiOperation<T>.log.Debug(ex, "API: " + this.GetRequestId() + " network disconnected error: " + ex.Message);
            throw;
         }
         catch (OperationCanceledException ex)
         {
            if (BaseHttpApiOperation<T>.Debug)
               BaseHttpApiOperation<T>.log.Debug(ex, "API: " + this.GetRequestId() + " operation cancelled.");
            throw;
         }
         catch (TimeoutException ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " operation timeout.");
            throw;
         }
         catch (ApiWrongResponseException ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " response validation error: " + ex.Message);
            response?.Dispose();
            throw;
         }
         catch (OAuth2InvalidClientException ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " invalid client: " + ex.Message);
            response?.Dispose();
            throw;
         }
         catch (OAuth2InvalidGrantException ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " invalid grant: " + ex.Message);
            response?.Dispose();
            throw;
         }
         catch (OAuth2ErrorException ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, string.Format("API: {0} oauth error: {1}", this.GetRequestId(), ex.Error));
            response?.Dispose();
            throw;
         }
         catch (Exception ex)
         {
            BaseHttpApiOperation<T>.log.Warn(ex, "API: " + this.GetRequestId() + " unknown error: " + ex.Message);
            response?.Dispose();
            throw new ApiException("Unknown network error.", ex);
         }
         return httpResponseMessage;
      }

      protected string ConvertToQueryString(IDictionary<string, string> queryParams)
      {
         // For {"a":"1","b":"x y"} this gives "a=1&b=" followed by the encoded "x y"; an empty
         // dictionary gives an empty string.
         return string.Join("&", queryParams.Select(q => string.Format("{0}={1}", HttpUtils.UrlEncode(q.Key), HttpUtils.UrlEncode(q.Value))).ToArray());
      }

      private Uri GetFullUri()
      {
         // Without parameters the stored uri is returned untouched, including any query it already
         // had.
         if (this.QueryParams != null && this.QueryParams.Any<KeyValuePair<string, string>>())
         {
            UriBuilder uriBuilder = this.GetUriBuilder();
            // Joining a single string returns it unchanged. Setting Query replaces any query
            // already on the stored uri, and UriBuilder supplies the leading '?'.
            uriBuilder.Query = string.Join("&", this.ConvertToQueryString(this.QueryParams));
            return uriBuilder.Uri;
         }
         return this.uri;
      }

      /// <summary>
      /// Builds a new message on each call, because an HttpRequestMessage cannot be sent twice and
      /// the retry path creates one operation per attempt. The request timeout is Timeout, or 30
      /// seconds when that is null.
      /// </summary>
      protected HttpRequestMessage CreateRequest()
      {
         HttpRequestMessage request = new HttpRequestMessage(this.method, this.GetFullUri());
         if (this.AcceptJsonAsResponse)
            HttpUtils.AddRequestMessageHeaderAcceptJson(request);
         TimeSpan? timeout = this.Timeout;
         request.SetTimeout(timeout ?? BaseHttpApiOperation<T>.DefaultTimeout);
         if (this.contentSetup != null)
            request.Content = this.contentSetup.CreateHttpContent();
         if (this.JwtToken != null)
            request.SetJwtToken(this.JwtToken);
         return request;
      }

      public IRetryHttpRequestAsyncPolicy RetryPolicy { get; }

      /// <summary>
      /// Only the first non-None token is kept; a token passed to the constructor also blocks later
      /// replacement.
      /// </summary>
      public void SetCancellationToken(CancellationToken ct)
      {
         if (!(this.CancellationToken == CancellationToken.None))
            return;
         this.CancellationToken = ct;
      }

      public virtual IHttpRequestOperation CreateOperation()
      {
         // Captures the current CancellationToken, so SetCancellationToken must be called before
         // this to take effect.
         return (IHttpRequestOperation) new HttpRequestOperation(this.CreateRequest(), this.completionOption, this.CancellationToken);
      }

      /// <summary>
      /// The cast selects the manager overload for plain operations.
      /// </summary>
      public virtual async Task<T> SendAsync(HttpRequestManager requestManager, QueueId queueId)
      {
         return await this.SendAsync(() => requestManager.AddOperation((IHttpApiOperation) this, queueId));
      }

      public async Task<T> SendAsync(HttpClient client)
      {
         return await this.SendAsync(() =>
         {
            // When the policy asks for retries, every attempt creates a new operation and request;
            // otherwise exactly one request is sent.
            return this.RetryPolicy.IsNeed ? this.RetryPolicy.SendRequest(async token => await this.CreateOperation().SendAsync(client), this.CancellationToken) : this.CreateOperation().SendAsync(client);
         });
      }

      /// <summary>
      /// Parse failures are rewrapped as ApiWrongResponseException with the cause as the inner
      /// exception. The finally block disposes the response whether parsing succeeds or fails.
      /// </summary>
      protected async Task<T> SendAsync(Func<Task<HttpResponseMessage>> sendTaskCreateFnc)
      {
         HttpResponseMessage response = await this.SendInternalAsync(sendTaskCreateFnc);
         T obj;
         try
         {
            try
            {
               obj = await this.ParseResponseAsync(response);
            }
            catch (Exception ex)
            {
               string message = "Cannot be parsed response for request: " + this.GetRequestId() + ", cause : " + ex.Message;
               BaseHttpApiOperation<T>.log.Error(ex, message);
               throw new ApiWrongResponseException(message, ex);
            }
         }
         finally
         {
            response?.Dispose();
         }
         return obj;
      }

      /// <summary>
      /// Records the ETag tag, which still includes its quotes (W/"abc" gives "abc" with quotes and
      /// IsWeak separate), plus Last-Modified and Content-Length, then deserialises the whole body
      /// as T. A null response leaves the previous ResponseMetadata in place and returns
      /// default(T); so does null content, after the ETag has been recorded.
      /// </summary>
      protected virtual async Task<T> ParseResponseAsync(HttpResponseMessage response)
      {
         if (response != null)
         {
            this.ResponseMetadata = new ApiOperationResponseMetadata()
            {
               ETag = (response.Headers == null) ? null : (response.Headers.ETag == null) ? null : response.Headers.ETag.Tag
            };
            if (response.Content != null)
            {
               this.ResponseMetadata.LastModified = response.Content.Headers == null ? new DateTimeOffset?() : response.Content.Headers.LastModified;
               this.ResponseMetadata.ContentSize = response.Content.Headers == null ? new long?() : response.Content.Headers.ContentLength;
               return fastJSON.JSON.ToObject<T>(await response.Content.ReadAsStringAsync());
            }
         }
         return default(T);
      }

      /// <summary>
      /// Combines the method and the stored uri; query parameters from QueryParams do not appear in
      /// it.
      /// </summary>
      public string GetRequestId()
      {
         return string.Format("{0} {1}", this.method, this.uri);
      }
   }
}
