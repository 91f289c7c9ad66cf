/*
 * Published after a server fetch replaces the user, carrying the merged result.
 */
namespace Sydenor.Backend.User
{
    public class UserRefreshedMessage
    {
        public readonly UserData User;

        public UserRefreshedMessage(UserData user)
        {
            this.User = user;
        }
    }
}
