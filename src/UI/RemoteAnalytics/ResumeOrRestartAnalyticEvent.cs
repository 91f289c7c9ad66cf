/*
 * Wraps an event collector named "continue_or_restart_dialog". WithUserChoice records the choice
 * twice, as its integer value and as its enum name, and returns this for chaining. SendAsync
 * forwards to the collector.
 */
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.UI.RemoteAnalytics
{
    public class ResumeOrRestartAnalyticEvent : IResumeOrRestartAnalyticEvent
    {
        private readonly IAnalyticEventDataCollector eventDataCollector;

        public ResumeOrRestartAnalyticEvent(IAnalyticEventManager analyticEventManager)
        {
            eventDataCollector = analyticEventManager?.CreateEventDataCollector("continue_or_restart_dialog");
        }

        public IResumeOrRestartAnalyticEvent WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice resumeOrRestartChoice)
        {
            // The "G" format yields the enum member name, or the number for a value with no
            // defined name.
            eventDataCollector.WithParameterValue("user_choice_id", (int)resumeOrRestartChoice)
                .WithParameterValue("user_choice_name", resumeOrRestartChoice.ToString("G"));
            
            return this;
        }
        
        public async Task SendAsync()
        {
            await eventDataCollector.SendAsync();
        }
    }
}
