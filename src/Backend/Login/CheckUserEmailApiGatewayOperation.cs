using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// GETs /auth/email with the email as a query parameter: whether an account has that email.
    /// Sent without a user token, before sign-in.
    /// </summary>
    public class CheckUserEmailApiGatewayOperation : BaseApiGatewayOperation<UserEmailResponseData>
    {
        private const string EmailParamName = "email";

        public CheckUserEmailApiGatewayOperation(string email, IRetryHttpRequestAsyncPolicy retryPolicy, CancellationToken ct)
            : base(HttpMethod.Get, "/auth/email", HttpCompletionOption.ResponseContentRead, retryPolicy, ct)
        {
            AppendQueryParam(EmailParamName, email);
        }
    }
}
