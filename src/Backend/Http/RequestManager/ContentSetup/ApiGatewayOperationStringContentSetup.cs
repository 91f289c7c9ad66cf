/*
 * Holds a string body with its encoding and media type, and builds a new StringContent from them
 * on each CreateHttpContent call, so every request gets its own content object even when the setup
 * is reused.
 */
using System.Net.Http;
using System.Text;
using Sydenor.Backend.Http.RequestManager.ContentSetup;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup
{
    public class ApiGatewayOperationStringContentSetup : IApiGatewayOperationContentSetup
    {
        private string stringContent;
        private Encoding encoding;
        private string mediaType;
        
        public ApiGatewayOperationStringContentSetup(string stringContent, Encoding encoding, string mediaType)
        {
            this.stringContent = stringContent;
            this.encoding = encoding;
            this.mediaType = mediaType;
        }

        public HttpContent CreateHttpContent()
        {
            return new StringContent(stringContent, encoding, mediaType);
        }
    }
}
