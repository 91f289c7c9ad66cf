using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
namespace Sydenor.Backend.Activity.Upload
{
    /// <summary>
    /// Authorised gateway operation without a typed payload, aimed at the app activities path.
    /// </summary>
    public class ActivityUploadCheckApiGatewayOperation : BaseAuthApiGatewayOperation<object>
    {
        private const string FeatureUriPath = "/activities/app";

        /// <summary>
        /// Asks whether the server has the uploaded activity; an error answer (404 while it is
        /// still being processed) fails the send.
        /// </summary>
        public ActivityUploadCheckApiGatewayOperation(string activityId, CancellationToken cancellationToken, IRetryHttpRequestAsyncPolicy retryPolicy)
            : base(HttpMethod.Get, FeatureUriPath, HttpCompletionOption.ResponseContentRead, retryPolicy, cancellationToken)
        {
            AppendQueryParam("activityId", activityId);
        }
    }
}
