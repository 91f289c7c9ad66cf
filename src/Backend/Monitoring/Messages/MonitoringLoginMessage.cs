/*
 * Message object carrying a login's username and password in two read-only public fields.
 */
namespace Sydenor.Backend.Monitoring.Messages
{
    public class MonitoringLoginMessage
    {
        public MonitoringLoginMessage(string username, string userPassword)
        {
            this.username = username;
            this.userPassword = userPassword;
        }
        
        public readonly string username;
        public readonly string userPassword;
    }
}
