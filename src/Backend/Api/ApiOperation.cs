using Sydenor.Backend.Http;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Legacy API call without a result: true when the server accepted it.
    /// </summary>
    public abstract class ApiOperation : ApiOperation<bool>
    {
        protected ApiOperation(ApiManager api = null, IRetryHttpRequestAsyncPolicy retryPolicy = null) : base(api, retryPolicy)
        {
        }

        protected override bool ParseResult(object json)
        {
            return true;
        }
    }
}
