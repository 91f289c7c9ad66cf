/*
 * Asks the nickname-availability endpoint about one username, sent as the username parameter, and
 * reads the reply as a boolean.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Login
{
    public class ApiOperationUsernameAvailability : ApiOperation<bool>
    {
        public readonly string Username;

        protected override string Uri => "user/nickavailable";

        public ApiOperationUsernameAvailability(string username) : base(null)
        {
            Username = username;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["username"] = Username;
        }

        protected override bool ParseResult(object obj)
        {
            // A reply whose text is not a boolean leaves result at its default, so the operation
            // yields false.
            bool.TryParse(obj.ToString(), out var result);
            return result;
        }
    }
}
