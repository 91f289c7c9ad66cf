// Wire format of the legacy REST API (base URL AppConfig.ApiUrl); the servers' stand-in keeps to
// the same. ApiOperation<T> (ApiOperationT.cs) implements it.
// - URL: ApiUrl joined with the operation's Uri; a leading '/' makes no difference.
// - Parameters of SetUpParameters: GET and DELETE send them as the query string, POST and PUT as
//   an application/x-www-form-urlencoded body; both percent-encoded UTF-8; null values left out.
// - With a signed-in user every call carries "Authorization: Bearer <access token>"; without one
//   it goes anonymous (sign-up). A 401 answer means the token was refused: it is renewed and the
//   call sent once more.
// - Success: a 2xx status whose body is the JSON result itself (object, array, string, number or
//   bool, read with fastJSON.JSON.Parse); an empty body is a null result. Operations without a
//   result (ApiOperation) only need the 2xx.
// - Failure: a non-2xx status with the JSON body {"code": int, "message": string} (ApiError);
//   404 gives ApiNotFoundErrorException, other statuses ApiErrorException.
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
