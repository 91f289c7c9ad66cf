/*
 * Holds an interaction id and a UI id pair, set once in the constructor and read-only afterwards.
 */
namespace Sydenor.UI.RemoteAnalytics.Model
{
    public class AnalyticsComponentButtonId
    {
        public string InteractionId { get; }

        public string UiId { get; }

        public AnalyticsComponentButtonId(string interactionId, string uiId)
        {
            InteractionId = interactionId;
            UiId = uiId;
        }
    }
}
