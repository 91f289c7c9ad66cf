/*
 * Immutable message naming a user to log out plus an invalid-client flag, both set at
 * construction.
 */
namespace Sydenor.Backend.Api
{
    public class ApiForceLogoutMessage
    {
        public readonly int UserId;
        public readonly bool InvalidClient;

        public ApiForceLogoutMessage(int userId, bool invalidClient)
        {
            InvalidClient = invalidClient;
            UserId = userId;
        }
    }
}
