/*
 * Keeps one interaction event per component. The first Init creates it, and later calls reuse it,
 * updating only the uid. Every Init also sets the button value to "App_CTA_" followed by the
 * interaction id.
 */
using System;

namespace Sydenor.UI.RemoteAnalytics
{
    public abstract class AnalyticsInteractionComponentBase : AnalyticsComponentBase
    {
        protected IInteractionAnalyticEvent InteractionEventDataCollector { get; set; }

        public virtual IInteractionAnalyticEvent Init(string interactionId, string uiId)
        {
            // Empty strings are rejected as well as null, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(interactionId))
            {
                throw new ArgumentNullException(nameof(interactionId));
            }

            if (string.IsNullOrEmpty(uiId))
            {
                throw new ArgumentNullException(nameof(uiId));
            }
            
            if (InteractionEventDataCollector == null)
                InteractionEventDataCollector = GetInteractionAnalyticCollector(uiId);
            else
                InteractionEventDataCollector.WithUid(uiId);
            
            // Example: interactionId "Play" gives the button value "App_CTA_Play".
            InteractionEventDataCollector
                .WithButton($"{AnalyticPrefixCta}{interactionId}");
            
            return InteractionEventDataCollector;
        }

        /// <summary>
        /// Forwards through the virtual two-string Init, so subclass overrides and their checks
        /// apply here.
        /// </summary>
        public IInteractionAnalyticEvent Init(Model.AnalyticsComponentButtonId analyticsId)
        {
            if (analyticsId == null)
                throw new ArgumentNullException(nameof(analyticsId));
            
            return Init(analyticsId.InteractionId, analyticsId.UiId);
        }
    }
}
