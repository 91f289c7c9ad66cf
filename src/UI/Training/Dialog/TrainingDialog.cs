/*
 * Base for dialogs shown during a training: a title, a footer line, the training time at the top
 * left, power and heart-rate readouts, and one main button. Subclasses supply the title, the
 * footer text and the main button through the abstract and overridden factory methods, which
 * Initialize calls once. The readouts start as placeholders and are changed only through
 * SetTrainingTime, SetPower and SetHeartRate. A click on the main button is forwarded to
 * MainButtonClickAction, and Escape runs EscapeAction if one is set.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public abstract class TrainingDialog : BaseDialog
    {
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string powerIcon = "icon-power";
        private const string heartIcon = "icon-heart";
        const int actionButtonWidth = 68;

        private UILabel dialogTitleLabel;

        private UILabel trainingTimeLabel;

        private UIImageLabel currentHeartRateImageLabel;

        private UIImageLabel currentPowerImageLabel;

        public UILabel FooterInfoTextLabel { get; set; }

        public System.Action EscapeAction { get; set; }

        protected abstract string GetDialogTitle();

        protected abstract string GetDialogFooterText();

        protected override void Initialize()
        {
            base.Initialize();

            // The title text is read from GetDialogTitle once here; later changes to what it
            // returns are not picked up.
            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle(), 16);
            dialogTitleLabel.Color = Colors.White;
            dialogTitleLabel.name = nameof(dialogTitleLabel);
            // Overflowing horizontally and truncating vertically keeps the title on a single line.
            dialogTitleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            dialogTitleLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            FooterInfoTextLabel = LabelFactory.Create(transform, GetDialogFooterText(), 12);
            FooterInfoTextLabel.Color = Colors.LightGray;
            FooterInfoTextLabel.name = nameof(FooterInfoTextLabel);

            // Placeholder until SetTrainingTime is first called.
            trainingTimeLabel = LabelFactory.Create(transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTimeLabel.Alignment = TextAnchor.MiddleCenter;
            trainingTimeLabel.Color = Colors.White;
            trainingTimeLabel.name = nameof(trainingTimeLabel);

            currentPowerImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentPowerImageLabel.Size = new Vector2(80, 44);
            currentPowerImageLabel.Label.Color =  Colors.White;
            currentPowerImageLabel.Label.Size = new Vector2(65, 25);
            currentPowerImageLabel.Label.Alignment = TextAnchor.MiddleLeft;
            currentPowerImageLabel.Space = 5;
            // With the format, the path becomes "Images/Icons/icon-power"; the heart icon is
            // loaded the same way.
            currentPowerImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, powerIcon));
            currentPowerImageLabel.Image.Color = Colors.LightGray;
            currentPowerImageLabel.Image.Size = new Vector2(12, 12);
            // Power and heart rate show "N/A" until SetPower or SetHeartRate supplies a value.
            currentPowerImageLabel.Text = "N/A";
            currentPowerImageLabel.name = nameof(currentPowerImageLabel);

            currentHeartRateImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentHeartRateImageLabel.Size = new Vector2(80, 44);
            currentHeartRateImageLabel.Label.Color = Colors.White;
            currentHeartRateImageLabel.Label.Size = new Vector2(65, 25);
            currentHeartRateImageLabel.Label.Alignment = TextAnchor.MiddleLeft;
            currentHeartRateImageLabel.Space = 5;
            currentHeartRateImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, heartIcon));
            currentHeartRateImageLabel.Image.Color = Colors.LightGray;
            currentHeartRateImageLabel.Text = "N/A";
            currentHeartRateImageLabel.Image.Size = new Vector2(12, 12);
            currentHeartRateImageLabel.name = nameof(currentHeartRateImageLabel);

            MainButton = CreateMainButton(transform);
            // A 68-pixel minimum and 5-pixel insets go in before SetPreferredWidth, so the width
            // it computes respects them.
            MainButton.MinWidth = actionButtonWidth;
            MainButton.LeftInset = 5;
            MainButton.RightInset = 5;
            MainButton.SetPreferredWidth();
            MainButton.name = nameof(MainButton);
            // MainButtonClickAction is read at click time, so it may be set or replaced after
            // Initialize.
            MainButton.OnClick.AddListener(() =>
            {
                MainButtonClickAction?.Invoke();
            });
        }

        /// <summary>
        /// Sets the current hearth rate value.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetHeartRate(string text)
        {
            currentHeartRateImageLabel.Text = text;
        }

        /// <summary>
        /// Sets the current power value.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetPower(string text)
        {
            currentPowerImageLabel.Text = text;
        }

        /// <summary>
        /// Sets the training time.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetTrainingTime(string text)
        {
            trainingTimeLabel.Text = text;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title is centered horizontally at the top with a 10-pixel offset.
            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
            // The footer spans the full dialog width and sits at the bottom.
            FooterInfoTextLabel.Size = new Vector2(Width, 16);
            FooterInfoTextLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            trainingTimeLabel.Size = new Vector2(82, 27);
            // The training time is fixed at 82 by 27 in the top-left corner.
            trainingTimeLabel.Layout(0, 0, 0, 0, 0, 0, 0, 0);

            currentPowerImageLabel.Layout(0.5f, 0.5f, 0, 0.5f, 60, 20, 0, 0);
            currentHeartRateImageLabel.Layout(0.5f, 0.5f, 1, 0.5f, 0, 20, 30, 0);

            // Anchored to the right edge with offsets of 8 and 6.
            MainButton.Layout(1, 0, 1, 0, 0, 8, 6, 0);
        }

        public override void OnEscape()
        {
            // A set EscapeAction replaces the base escape behavior entirely.
            if (EscapeAction != null)
            {
                EscapeAction.Invoke();
            }
            else
            {
                base.OnEscape();
            }
        }
    }
}
