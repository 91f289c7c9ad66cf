/*
 * Shows an error text with a try-again button under it, sizes itself to the two, and runs on click
 * whatever action was set last.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// An error message with a try-again button under it; the button runs the action given to
    /// SetButtonAction.
    /// </summary>
    public class ErrorView : NoDataView
    {
        private const float ButtonSpacing = 24f;

        private UIButton button;

        private Action buttonAction;

        protected override void Initialize()
        {
            base.Initialize();
            SetLabel(I18n.Other.Get("oopsTryAgainError"));
            button = ButtonFactory.Workouts.CreateJonquil(transform, I18n.General.Get("tryAgainButton"));
            button.name = "button";
            // The lambda reads buttonAction at click time, so SetButtonAction may be called at any
            // point, and a null action makes the click do nothing.
            button.OnClick.AddListener(() => buttonAction?.Invoke());
        }

        public void SetButtonAction(Action action)
        {
            buttonAction = action;
        }

        public UIButton GetButton()
        {
            return button;
        }

        public override void TrimSize()
        {
            label.TrimSize(MaxWidth);
            // Width is the wider of label and button; height stacks them with ButtonSpacing
            // between, e.g. a 40 high label and a 56 high button give 120.
            Size = new Vector2(Mathf.Max(label.Width, button.Width), label.Height + ButtonSpacing + button.Height);
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            button.Layout(0.5f, 1f, 0.5f, 1f);
        }
    }
}
