/*
 * Describes one marketing-dialog button: its label, dialog action style, an optional URI and an
 * optional analytics id, all fixed at construction.
 */
using System;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class MarketingButtonViewModel
    {
        public string Title { get; }
        public DialogActionStyle ActionStyle { get; }
        public Uri ActionUri { get; }
        public AnalyticsComponentButtonId AnalyticsId { get; }

        /// <summary>
        /// Lets callers give an analytics id as the third argument without a URI; ActionUri is then
        /// null.
        /// </summary>
        public MarketingButtonViewModel(string title, DialogActionStyle style, AnalyticsComponentButtonId analyticId) :
            this(title, style, null, analyticId)
        {
        }

        public MarketingButtonViewModel(string title, DialogActionStyle style, Uri actionUri = null, AnalyticsComponentButtonId analyticId = null)
        {
            Title = title;
            ActionStyle = style;
            ActionUri = actionUri;
            AnalyticsId = analyticId;
        }
    }
}
