/*
 * One tutorial step: a title, a description and a function that finds the view to highlight. View
 * calls that function on every access and returns null when there is no function, which shows the
 * final panel.
 */
using System;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialStep
    {
        public UIView View => GetViewAction?.Invoke();
        public string Title { get; private set; }
        public string Description { get; private set; }
        public Func<UIView> GetViewAction { get; private set; }

        public TutorialStep(Func<UIView> getViewAction, string title, string description)
        {
            GetViewAction = getViewAction;
            Title = title;
            Description = description;
        }
    }
}
