using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// API gateway call that carries the user's access token.
    /// </summary>
    public interface IAuthApiGatewayOperation : IHttpApiOperation
    {
        IHttpRequestOperation GetAuthHttpOperation(IOAuthTokenContainer token);
    }
}
