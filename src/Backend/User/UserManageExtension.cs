/*
 * Combines the manager's current user and settings into a new LoggedUserInfo.
 */
using Sydenor.Backend.Login;

namespace Sydenor.Backend.User
{
    public static class UserManageExtension
    {
        public static LoggedUserInfo LoggedUserInfo(this IUserManager userManager)
        {
            return new LoggedUserInfo(userManager.GetUser(), userManager.GetSettings());
        }
    }
}
