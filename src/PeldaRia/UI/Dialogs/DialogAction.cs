using System;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// A button of a <see cref="UIDialog"/>: its title, its style and what a click does.
    /// </summary>
    public class DialogAction
    {
        public string Title { get; }

        public DialogActionStyle Style { get; }

        public Action Action { get; }

        public DialogAction(string title, DialogActionStyle style, Action action)
        {
            Title = title;
            Style = style;
            Action = action;
        }
    }
}
