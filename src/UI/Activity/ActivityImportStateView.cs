/*
 * A fixed-size rounded card that shows an activity upload's status: a title, a status icon on a
 * white circle (or a waiting indicator while importing), an info line and an optional action
 * button. Set switches on the import state to choose the icon, colour, text and button callback,
 * then lays the card out again right away. Initialize ends by calling Set with Importing, so a new
 * card starts in the waiting state.
 */
using Sydenor.Backend.Activity;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityImportStateView : UIView
    {
        private const int ViewHeight = 186;
        private const int ViewWidth = 214;

        /// <summary>
        /// Paths loaded with Resources.Load in Set. Both are public constants.
        /// </summary>
        public const string IconSuccess = "Images/Icons/status-success";
        public const string IconError = "Images/Icons/status-error";

        protected UILabel titleLabel;
        protected UILabel infoTextLabel;
        protected UIView importStateImageBackground;
        protected UIImage importStateImage;

        /// <summary>
        /// Public so a screen can add this button to its navigation. Only this view changes it.
        /// </summary>
        public UIButton ActionButton { get; private set; }

        private UIWaitingIndicatorView waitingIndicator;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Text = I18n.Other.Get("activityDetailUploadStatusTitleLabel");
            titleLabel.Size = new Vector2(263, 19);
            titleLabel.Alignment = TextAnchor.MiddleCenter;

            // If the localised title is wider than 263 when trimmed, auto-sizing and truncation
            // are turned on.
            if (titleLabel.GetTrimmedSize().x > 263)
            {
                titleLabel.EnableAutoSizing = true;
                titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            }

            infoTextLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            infoTextLabel.name = "infoTextLabel";
            infoTextLabel.Color = Colors.White50;
            infoTextLabel.Size = new Vector2(262, 14);
            infoTextLabel.Alignment = TextAnchor.UpperCenter;

            // Created with empty text and hidden. Set gives it its label and click listener for
            // each state.
            ActionButton =
                ButtonFactory.CreateBlue(transform, string.Empty, null, ButtonSize.Plain, ButtonStyle.Plain);

            ActionButton.name = "ActionButton";
            ActionButton.Hidden = true;

            importStateImageBackground = UIRect.Create<UIView>(transform, "importStateImageBackground");
            importStateImageBackground.Size = new Vector2(42, 42);
            importStateImageBackground.BackgroundColor = Colors.White;

            // A radius of 21 is half of the 42-unit size, which makes the background a circle.
            importStateImageBackground.SetCornerRadius(21);

            importStateImage = UIRect.Create<UIImage>(importStateImageBackground.transform, "importStateImage");

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform, "waitingIndicator");
            // The indicator is tied to the icon background and is shown only in the Importing
            // state.
            waitingIndicator.SetTarget(importStateImageBackground);

            // Empty id and null actions are fine here because the Importing state hides the
            // button.
            Set(ActivityImportState.Importing, string.Empty, null, null);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title is stretched to the card's current width before it is placed.
            titleLabel.Width = Width;
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 69);

            infoTextLabel.TrimSize(204);
            infoTextLabel.Layout(0.5f, 0, 0.5f, 0, 0, 89);

            importStateImageBackground.Layout(0.5f, 0, 0.5f, 0, 0, 15);
            importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f);

            ActionButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);
        }

        public void Set(ActivityImportState importState, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction)
        {
            // Enum values with no case leave the icon, text and button as they were and only
            // resize and re-layout.
            switch (importState)
            {
                // Importing does not change the sprite, so any earlier icon stays under the
                // indicator.
                case ActivityImportState.Importing:
                    waitingIndicator.Show();

                    infoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");

                    ActionButton.Hidden = true;
                    break;

                case ActivityImportState.Error:
                    importStateImage.Sprite = Resources.Load<Sprite>(IconError);
                    importStateImage.Color = Colors.Orange;

                    waitingIndicator.Hide();

                    infoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");

                    ActionButton.Hidden = false;
                    ActionButton.Text = I18n.Other.Get("activityUploadAgain");
                    // Old listeners are removed first so that repeated Set calls don't stack
                    // callbacks. A null action makes the click do nothing.
                    ActionButton.OnClick.RemoveAllListeners();

                    ActionButton.OnClick.AddListener(() =>
                    {
                        reUploadAction?.Invoke();
                    });

                    ActionButton.SetPreferredWidth();
                    break;

                // Pending reuses the success icon but tints it orange. Its diary callback gets an
                // empty string instead of the activity id.
                case ActivityImportState.Pending:
                    importStateImage.Sprite = Resources.Load<Sprite>(IconSuccess);
                    importStateImage.Color = Colors.Orange;

                    waitingIndicator.Hide();

                    infoTextLabel.Text = I18n.Other.Get("activityDetailPendingInfoLabel");

                    // Without external browser support there is no button, so the screen's
                    // navigation has no action node.
                    if (AppConfig.CanUseExternalBrowser)
                    {
                        ActionButton.Hidden = false;
                        ActionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                        ActionButton.OnClick.RemoveAllListeners();

                        ActionButton.OnClick.AddListener(() =>
                        {
                            showTrainingDiaryAction?.Invoke(string.Empty);
                        });

                        ActionButton.SetPreferredWidth();
                    }
                    else
                    {
                        ActionButton.Hidden = true;
                    }
                    break;

                // Success tints the icon green and passes the real activityId to the diary
                // callback.
                case ActivityImportState.Success:
                    importStateImage.Sprite = Resources.Load<Sprite>(IconSuccess);
                    importStateImage.Color = Colors.Green;

                    waitingIndicator.Hide();

                    infoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");

                    if (AppConfig.CanUseExternalBrowser)
                    {
                        ActionButton.Hidden = false;
                        ActionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                        ActionButton.OnClick.RemoveAllListeners();

                        ActionButton.OnClick.AddListener(() =>
                        {
                            showTrainingDiaryAction?.Invoke(activityId);
                        });

                        ActionButton.SetPreferredWidth();
                    }
                    else
                    {
                        ActionButton.Hidden = true;
                    }
                    break;
            }

            // Halves the sprite's native size. For example, a 48×48 sprite is shown at 24×24.
            importStateImage.Size = importStateImage.NativeSize / 2;

            // Laid out at once so the new text and the button's preferred width are placed without
            // waiting for a layout pass.
            LayoutChildren();
        }
    }
}
