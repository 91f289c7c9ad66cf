/*
 * Base for dialogs with a title label, a main button and an optional right button, all built in
 * Initialize. Each button hides the dialog and then runs its callback, but only while the dialog
 * is on top. Start focuses the main button, and LayoutChildren picks button placements by which of
 * the two buttons exist.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dialog
{
    public abstract class TwoButtonDialog : BaseDialog
    {
        protected const int DefaultTitleHeight = 36;
        protected UILabel dialogTitleLabel;

        public UIButton RightButton;

        public System.Action RightButtonClickAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            // GetDialogTitle and GetDialogTitleSize are called from Initialize, so overrides must
            // already work at that point.
            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle(), 16, FontTypeFace.Proportional);
            dialogTitleLabel.name = "dialogTitleLabel";
            // Title text that does not fit the fixed 36-high label is truncated.
            dialogTitleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            dialogTitleLabel.Size = GetDialogTitleSize();

            MainButton = CreateMainButton(transform);
            // CreateMainButton may return null, in which case no main button or listener is set
            // up.
            if (MainButton != null)
            {
                MainButton.name = "MainButton";
                MainButton.OnClick.AddListener(() =>
                {
                    // Clicks are ignored while another dialog is above this one.
                    if (!IsOnTop())
                    {
                        return;
                    }

                    // The dialog is hidden before the callback runs, so a callback that opens
                    // another dialog does so after this one is gone.
                    Hide();
                    MainButtonClickAction?.Invoke();
                });
            }

            // Derived classes may return null here for a single-button dialog.
            RightButton = CreateRightButton(transform);
            if (RightButton != null)
            {
                RightButton.name = "RightButton";
                RightButton.OnClick.AddListener(() =>
                {
                    if (!IsOnTop())
                    {
                        return;
                    }

                    Hide();

                    RightButtonClickAction?.Invoke();
                });
            }
        }

        protected abstract UIButton CreateRightButton(Transform parent);
        protected abstract string GetDialogTitle();

        protected override void Start()
        {
            base.Start();

            // The main button is selected only when this dialog is on top, so a dialog opened
            // underneath does not take focus.
            if (IsOnTop() && MainButton != null)
            {
                MainButton.ButtonComponent.Select();
            }
        }

        protected override void SetDialogColors()
        {
            base.SetDialogColors();

            if (dialogTitleLabel != null)
            {
                // Black title on modal dialogs, white otherwise.
                dialogTitleLabel.Color = Modal ? Colors.Black : Colors.White;
            }
        }

        protected virtual Vector2 GetDialogTitleSize()
        {
            return new Vector2(Width, DefaultTitleHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // With both buttons they get paired Layout arguments; with only one, either button
            // gets the same single-button arguments.
            if (MainButton != null && RightButton != null)
            {
                MainButton.Layout(0.5f, 1, 1, 1, 0, 0, 10, 15);
                RightButton.Layout(0.5f, 1, 0, 1, 10, 0, 0, 15);
            }
            else if (MainButton != null)
            {
                MainButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 15);
            }
            else if (RightButton != null)
            {
                RightButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 15);
            }
        }
    }
}
