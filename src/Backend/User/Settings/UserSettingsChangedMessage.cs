/*
 * Message that carries the changed settings snapshot for subscribers to read.
 */
namespace Sydenor.Backend.User.Settings
{
    public class UserSettingsChangedMessage
    {
        public UserSettingsData Data { get; private set; }

        public UserSettingsChangedMessage(UserSettingsData data)
        {
            Data = data;
        }
    }
}
