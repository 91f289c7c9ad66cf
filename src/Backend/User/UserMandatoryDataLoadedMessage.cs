/*
 * Carries a success flag for the loading of mandatory user data.
 */
namespace Sydenor.Backend.User
{
    public class UserMandatoryDataLoadedMessage
    {
        public bool Success { get; }
        
        public UserMandatoryDataLoadedMessage(bool success)
        {
            Success = success;
        }
    }
}
