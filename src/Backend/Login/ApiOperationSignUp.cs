/*
 * Sign-up request that reuses ApiOperationPostUser's user name, email and password handling but
 * posts to the sign-in create endpoint, adding the app's client credentials.
 */
using System.Collections.Generic;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login
{
    internal class ApiOperationSignUp : ApiOperationPostUser
    {
        public ApiOperationSignUp(string userName, string email, string password) : base(userName, email, password)
        {
        }

        protected override string Uri
        {
            get { return "/user/signin/create"; }
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Base parameters are filled first, so the client_id and client_secret entries are
            // added beside them and replace any entry with the same key.
            base.SetUpParameters(p);
            p["client_id"] = apiManager.Config.ClientId;
            p["client_secret"] = apiManager.Config.ClientSecret;
        }
    }
}
