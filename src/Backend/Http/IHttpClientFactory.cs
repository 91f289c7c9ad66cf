using System;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    public interface IHttpClientFactory : IDisposable
    {
        /// <summary>
        /// New client that sends the app's User-Agent and honours per-request timeouts. The given
        /// handler, when there is one, is put in front of the network handler.
        /// </summary>
        HttpClient CreateWithUA(HttpMessageHandler handler = null);
    }
}
