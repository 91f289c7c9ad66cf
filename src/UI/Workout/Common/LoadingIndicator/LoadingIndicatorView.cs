/*
 * Draws a spinning wheel with an optional message under it and a cancel button that shows only
 * while a cancel action is set. Update turns the wheel each frame. LayoutChildren reserves height
 * for the message and the button when present, sizes the wheel as a square in what is left and
 * centres it there, then puts the message below the wheel. SetMessage and SetCancelAction only
 * flag a relayout, so their effect shows on the next layout pass.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    /// <summary>
    /// A spinning wheel filling the view, with an optional message under it and a cancel button
    /// shown only while a cancel action is set.
    /// </summary>
    public class LoadingIndicatorView : UIView
    {
        private const string SpinnerPath = "Images/Workouts/Icons/icon-loading";

        /// <summary>
        /// Degrees a second.
        /// </summary>
        private const float RotationSpeed = 360f;

        private const float Spacing = 24f;

        private UIImage spinner;

        private UILabel messageLabel;

        private UIButton cancelButton;

        private Action cancelAction;

        private float rotation;

        protected override void Initialize()
        {
            base.Initialize();
            spinner = Create<UIImage>(transform, "spinner");
            spinner.Sprite = Resources.Load<Sprite>(SpinnerPath);
            spinner.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            messageLabel = LabelFactory.Create(transform, 20, Fonts.Workouts.Roboto400);
            messageLabel.name = "messageLabel";
            messageLabel.Color = Colors.Workouts.White;
            messageLabel.Alignment = TextAnchor.MiddleCenter;

            cancelButton = ButtonFactory.Workouts.CreateBlack(transform, I18n.Dashboard.Get("cancelButton"));
            cancelButton.name = "cancelButton";
            cancelButton.OnClick.AddListener(() => cancelAction?.Invoke());
            cancelButton.Hidden = true;
        }

        public void SetMessage(string message)
        {
            // Null becomes empty, and an empty text makes LayoutChildren reserve no room for the
            // message.
            messageLabel.Text = message ?? string.Empty;
            NeedsLayoutChildren = true;
        }

        public void SetCancelAction(Action action)
        {
            cancelAction = action;
            // A null action both clears the callback and hides the button, which frees its space
            // in the layout.
            cancelButton.Hidden = action == null;
            NeedsLayoutChildren = true;
        }

        public UIButton GetCancelButton()
        {
            return cancelButton;
        }

        protected override void Update()
        {
            base.Update();
            // Scaled by frame time, so the wheel makes one full turn a second at any frame rate;
            // the negative angle turns it clockwise.
            rotation -= RotationSpeed * Time.deltaTime;
            spinner.RectTransform.rotation = Quaternion.Euler(0f, 0f, rotation);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The wheel is a square of the shorter side, less room for the message and button.
            var below = (string.IsNullOrEmpty(messageLabel.Text) ? 0f : messageLabel.Height + Spacing)
                + (cancelButton.Hidden ? 0f : cancelButton.Height + Spacing);
            // Example: a 600 by 400 view with a 30 high message and no button reserves 54 below,
            // so the wheel is 346 square, centred at y 173.
            var side = Mathf.Max(0f, Mathf.Min(Width, Height - below));
            spinner.Size = new Vector2(side, side);
            spinner.Center = new Vector2(Width / 2f, (Height - below) / 2f);

            messageLabel.TrimSize(Width);
            messageLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, spinner.Bottom + Spacing);
            cancelButton.Layout(0.5f, 1f, 0.5f, 1f);
        }
    }
}
