/*
 * Wraps a string as the single named part of a multipart form-data body.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup
{
    /// <summary>
    /// Set up http operation content as a multipart content
    /// </summary>
    public class MultipartFormDataContentSetup : IApiGatewayOperationContentSetup
    {
        private readonly string name;
        private readonly string stringContent;
        private readonly System.Func<string, string> onCreationContentAction;

        public MultipartFormDataContentSetup(string name, string stringContent, System.Func<string, string> onCreationContentAction = null)
        {
            this.name = name;
            this.stringContent = stringContent;
            this.onCreationContentAction = onCreationContentAction;
        }

        public HttpContent CreateHttpContent()
        {
            // The optional transform runs on every call and its result is sent. If it returns
            // null, or none was given, the untransformed string is used; with x => x.Trim(), " a "
            // becomes "a".
            var content = new StringContent(onCreationContentAction?.Invoke(stringContent) ?? stringContent);
            var multipart = new MultipartFormDataContent();
            multipart.Add(content, name);
            return multipart;
        }
    }
}
