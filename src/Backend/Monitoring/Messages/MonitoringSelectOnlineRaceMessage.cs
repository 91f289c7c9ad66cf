/*
 * Message object carrying the EventData of a selected online race in a read-only public field.
 */
using Sydenor.Backend.Event;

namespace Sydenor.Backend.Monitoring.Messages
{
    public class MonitoringSelectOnlineRaceMessage
    {
        public readonly EventData onlinerace;
        
        public MonitoringSelectOnlineRaceMessage(EventData onlinerace)
        {
            this.onlinerace = onlinerace;
        }
        
    }
}
