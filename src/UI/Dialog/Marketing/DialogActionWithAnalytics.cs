/*
 * Adds a required analytics button id to a DialogAction, so a dialog can register that id on the
 * button it creates for the action.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class DialogActionWithAnalytics : DialogAction
    {
        public AnalyticsComponentButtonId AnalyticsButtonId { get; }

        public DialogActionWithAnalytics(string title, DialogActionStyle style, AnalyticsComponentButtonId analyticsButtonId, Action action) : base(title, style, action)
        {
            // A null id throws ArgumentNullException at construction.
            AnalyticsButtonId = analyticsButtonId ?? throw new ArgumentNullException("analyticsButtonId should not be null for DialogActionWithAnalytics");
        }
    }
}
