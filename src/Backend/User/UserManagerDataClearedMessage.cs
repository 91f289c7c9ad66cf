/*
 * Published when the manager wipes the cached and stored user data.
 */
namespace Sydenor.Backend.User
{
    public class UserManagerDataClearedMessage
    {
    }
}
