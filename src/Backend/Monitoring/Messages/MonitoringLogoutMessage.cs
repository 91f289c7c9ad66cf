/*
 * Carries no data; its type alone tells receivers what happened.
 */
namespace Sydenor.Backend.Monitoring.Messages
{
    public class MonitoringLogoutMessage
    {
    }
}
