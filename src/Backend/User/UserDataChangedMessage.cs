/*
 * Published after a local user edit is saved, carrying that user.
 */
namespace Sydenor.Backend.User
{
    public class UserDataChangedMessage
    {
        public UserDataChangedMessage(UserData data)
        {
            Data = data;
        }

        public UserData Data { get; }
    }
}
