using Sydenor.Backend.Http.RequestManager;
namespace Sydenor.Backend.Activity.Upload
{
    /// <summary>
    /// Authorised gateway operation without a typed payload, aimed at the app activities path.
    /// </summary>
    public class ActivityUploadCheckApiGatewayOperation : BaseAuthApiGatewayOperation<object>
    {
        private const string FeatureUriPath = "/activities/app";
    }
}
