/*
 * Wraps one HttpRequestMessage for sending through a queue's HttpClient. SendAsync attaches a JWT
 * from TokenContainer when one is set and sends with the stored completion option and cancellation
 * token. It disposes the message on both success and failure, and awaits ResponseDelegate before
 * returning the response. Because the message is disposed after one send, an operation can be sent
 * only once, so HttpRequestQueue gets a fresh operation from CreateOperation for each retry.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.RequestManager
{
    ///<summary>
    ///Contain operation data, request, headers, body etc. and method what to do after operation completed
    /// </summary>
    public class HttpRequestOperation : IHttpRequestOperation
    {
        private readonly HttpCompletionOption completionOption;

        /// <summary>
        /// A default completionOption is ResponseContentRead, so the whole body is buffered before
        /// SendAsync returns.
        /// </summary>
        public HttpRequestOperation(HttpRequestMessage requestMessage, HttpCompletionOption completionOption = default, CancellationToken cancellationToken = default)
        {
            RequestMessage = requestMessage;
            this.completionOption = completionOption;
            CancellationToken = cancellationToken;
        }

        protected HttpCompletionOption CompletionOption => completionOption;

        public IOAuthTokenContainer TokenContainer { get; set; }

        public CancellationToken CancellationToken { get; }

        protected HttpRequestMessage RequestMessage { get; }

        public bool IsCancelled => CancellationToken.IsCancellationRequested;

        public Func<HttpResponseMessage, Task> ResponseDelegate { get; set; }

        public virtual async Task<HttpResponseMessage> SendAsync(HttpClient httpClient)
        {
            try
            {
                if (TokenContainer != null)
                {
                    RequestMessage.SetJwtToken( await TokenContainer.GetAccessTokenAsync());
                }
                
                var response = await httpClient.SendAsync(RequestMessage, CompletionOption, CancellationToken);

                RequestMessage?.Dispose();

                if (ResponseDelegate != null)
                {
                    // An exception from the delegate goes to the catch, which disposes the message
                    // and rethrows, so the response is not returned.
                    await ResponseDelegate(response);
                }

                return response;
            }
            catch
            {
                RequestMessage?.Dispose();
                throw;
            }
        }

        public string GetRequestId()
        {
            return $"{RequestMessage.Method} {RequestMessage.RequestUri}";
        }
    }
}
