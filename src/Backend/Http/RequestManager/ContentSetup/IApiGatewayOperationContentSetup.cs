using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup
{
    /// <summary>
    /// Creates the body of a request; called once for each attempt, because sent content is
    /// disposed.
    /// </summary>
    public interface IApiGatewayOperationContentSetup
    {
        HttpContent CreateHttpContent();
    }
}
