/*
 * Describes one API call whose result is JSON of type T. SendAsync asks the subclass for a body
 * through GetRequestContentBody, puts it into the query for GET and DELETE or into the body for
 * POST and PUT, and queues the request on the HttpRequestManager taken from the IoC container. A
 * successful response is deserialized through ParseResult. Every failure, whether while building,
 * sending, on a non-success status or while parsing, ends in default(T) instead of an exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Newtonsoft.Json;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
    public class HttpDataRequestBase<T>
    {
        public const string MediaTypeFormUrlencoded = "application/x-www-form-urlencoded";
        
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        private readonly HttpRequestManager requestManager;

        private static readonly TimeSpan OperationTimeOut = TimeSpan.FromSeconds(10);

        private readonly HttpMethod httpMethod;
        private readonly UriBuilder apiUriBuilder;
        private readonly QueueId requestQueueId;
        private readonly string mediaType;

        /// <summary>
        /// Response logging needs both the logger's debug level and MPCommon.Config.Debug.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && MPCommon.Config.Debug;

        public HttpDataRequestBase([NotNull] HttpMethod httpMethod, [NotNull] Uri apiUri, QueueId requestQueueId, string mediaType = null)
        {
            if (apiUri == null)
            {
                throw new ArgumentNullException(nameof(apiUri));
            }

            // POST and PUT carry the body as StringContent with this media type, so it is required
            // up front; GET and DELETE ignore it.
            if (httpMethod == HttpMethod.Post || httpMethod == HttpMethod.Put)
            {
                if (string.IsNullOrEmpty(mediaType))
                {
                    throw new ArgumentNullException(nameof(mediaType), "Required for http Post and Put.");
                }
            }

            requestManager = IoC.Get<HttpRequestManager>();
            
            if (requestManager == null)
            {
                throw new ArgumentNullException(nameof(requestManager));
            }

            this.httpMethod = httpMethod;
            this.mediaType = mediaType;

            apiUriBuilder = new UriBuilder(apiUri);
            this.requestQueueId = requestQueueId;
        }

        public async Task<T> SendAsync(CancellationToken token)
        {
            HttpContent requestContent = null;
            string responseBodyStr;

            try
            {
                var requestBody = GetRequestContentBody();

                if (!string.IsNullOrEmpty(requestBody))
                {
                    if (httpMethod == HttpMethod.Get || httpMethod == HttpMethod.Delete)
                    {
                        // Setting Query replaces any query given in apiUri. The builder is kept
                        // between calls, so a second SendAsync on the same instance overwrites the
                        // query again.
                        apiUriBuilder.Query = requestBody;
                    }
                    else if (httpMethod == HttpMethod.Post || httpMethod == HttpMethod.Put)
                    {
                        requestContent = new StringContent(requestBody, null, mediaType);
                    }
                    else
                    {
                        throw new InvalidOperationException($"Cannot process HttpMethod: {httpMethod}");
                    }
                }
            }
            catch (Exception exc)
            {
                log.Error(exc, $"Cannot create API request {apiUriBuilder.Uri}: {exc.Message}");
                // default(T) is null for reference types, so callers cannot tell a build error
                // from a failed or empty response.
                return default;
            }

            var request = new HttpRequestMessage(httpMethod, apiUriBuilder.Uri) {Content = requestContent};
            // The token is handed to the queued operation; a cancellation surfaces as an exception
            // caught below and yields default(T).
            request.SetTimeout(OperationTimeOut);
            HttpUtils.AddRequestMessageHeaderAcceptJson(request);
            HttpResponseMessage response = null;
            
            try
            {
                response = await requestManager.AddOperation(new HttpRequestOperation(request, cancellationToken: token), requestQueueId);
                request?.Dispose();
                responseBodyStr = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;

                if (Debug)
                {
                    log.Debug($"API: {GetLogString()} response: [{response.StatusCode}] " + responseBodyStr.SubstringMax(1000));
                }

                var success = response.IsSuccessStatusCode;
                response?.Dispose();

                // A success status with no content also yields default(T).
                if (!success || responseBodyStr == null)
                {                    
                    return default;
                }
            }
            catch (Exception exc)
            {
                // Send failures, including cancellation, are logged only when Debug is on, while
                // parse failures below are always logged as errors.
                if (Debug)
                {
                    log.Debug(exc, $"API: {GetLogString()} failed: {exc.Message}");
                }

                response?.Dispose();
                request?.Dispose();

                return default;
            }

            try
            {
                return ParseResult(responseBodyStr);
            }
            catch (Exception exc)
            {
                log.Error(exc, $"API: {GetLogString()} not a JSON response: {responseBodyStr.SubstringMax(1000)}");
                return default;
            }
        }

        /// <summary>
        /// Subclasses can replace the Newtonsoft deserialization; any exception thrown here is
        /// caught by SendAsync.
        /// </summary>
        protected virtual T ParseResult(string responseStr)
        {
            return JsonConvert.DeserializeObject<T>(responseStr);
        }
        
        /// <summary>
        /// Returning null or empty sends no body and leaves the query untouched.
        /// </summary>
        protected virtual string GetRequestContentBody()
        {
            return null;
        }

        private string GetLogString()
        {
            return $"{httpMethod} {apiUriBuilder}";
        }
    }
}
