using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// One prepared request; it can be sent only once.
    /// </summary>
    public interface IHttpRequestOperation : IRequestOperation
    {
        /// <summary>
        /// When set, the access token is read from it right before sending.
        /// </summary>
        IOAuthTokenContainer TokenContainer { get; set; }

        Task<HttpResponseMessage> SendAsync(HttpClient httpClient);
    }
}
