/*
 * Declares an API operation whose request is an HTTP PUT to /user/socials/activateaccount, with no
 * parameters of its own.
 */
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Login
{
    internal class ApiOperationActivateAccount : ApiOperation
    {
        public ApiOperationActivateAccount()
            : base(null)
        {
        }

        protected override HttpMethod HttpMethod => HttpMethod.Put;

        protected override string Uri => "/user/socials/activateaccount";
    }
}
