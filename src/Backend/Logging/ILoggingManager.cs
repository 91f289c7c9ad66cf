/*
 * Contract for attaching a user's identity and named metadata values to logging.
 */
namespace Sydenor.Backend.Logging
{
    public interface ILoggingManager
    {
        void SetUser(string username, string userId, string email);

        void SetUserMetadata(string key, string value);
    }
}
