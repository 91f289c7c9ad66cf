using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// A dialog box: an optional title and message and a row of buttons, one per
    /// <see cref="DialogAction"/> added. <see cref="SetPreferredSize"/> trims the labels to
    /// MaxWidth less the insets, then sizes the box (AdjustWidth, AdjustHeight); LayoutChildren
    /// puts the title and the message under each other from the top-left inset and the buttons in
    /// one row ending at the bottom-right inset. It is shown and hidden by the view that holds it
    /// (UIDialogsView, DialogsView).
    /// </summary>
    public class UIDialog : UIView
    {
        protected readonly List<DialogAction> actions = new List<DialogAction>();

        protected readonly List<UIButton> buttons = new List<UIButton>();

        protected UILabel titleLabel;

        protected UILabel messageLabel;

        public Insets Insets { get; set; } = new Insets(24f);

        public float Spacing { get; set; } = 16f;

        public float MaxWidth { get; set; } = 480f;

        public void SetTitle(string title)
        {
            if (titleLabel == null)
            {
                CreateTitleLabel();
            }
            titleLabel.Text = title;
            NeedsLayoutChildren = true;
        }

        public void SetMessage(string message)
        {
            if (messageLabel == null)
            {
                CreateMessageLabel();
            }
            messageLabel.Text = message;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Adds a button for action at the end of the row.
        /// </summary>
        public void AddAction(DialogAction action)
        {
            actions.Add(action);
            buttons.Add(CreateButton(action));
            NeedsLayoutChildren = true;
        }

        public virtual void SetPreferredSize()
        {
            float maxLabelWidth = MaxWidth - Insets.leftRight;
            if (titleLabel != null)
            {
                titleLabel.TrimSize(maxLabelWidth);
            }
            if (messageLabel != null)
            {
                messageLabel.TrimSize(maxLabelWidth);
            }
            AdjustWidth();
            AdjustHeight();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The Escape key while the dialog is shown; the dialog's owner decides what it does.
        /// </summary>
        public virtual void OnEscape()
        {
        }

        protected virtual UILabel CreateTitleLabel()
        {
            titleLabel = Create<UILabel>(transform, "titleLabel");
            return titleLabel;
        }

        protected virtual UILabel CreateMessageLabel()
        {
            messageLabel = Create<UILabel>(transform, "messageLabel");
            return messageLabel;
        }

        /// <summary>
        /// Makes the button of action: a click runs the action.
        /// </summary>
        protected virtual UIButton CreateButton(DialogAction action)
        {
            UIButton button = Create<UIButton>(transform, action.Title);
            button.Text = action.Title;
            button.OnClick.AddListener(() => action.Action?.Invoke());
            button.SetPreferredWidth();
            return button;
        }

        protected virtual void AdjustWidth()
        {
            float width = ButtonsWidth();
            if (titleLabel != null)
            {
                width = Mathf.Max(width, titleLabel.Width);
            }
            if (messageLabel != null)
            {
                width = Mathf.Max(width, messageLabel.Width);
            }
            Width = Mathf.Min(width + Insets.leftRight, MaxWidth);
        }

        protected virtual void AdjustHeight()
        {
            float height = Insets.top;
            if (titleLabel != null)
            {
                height += titleLabel.Height + Spacing;
            }
            if (messageLabel != null)
            {
                height += messageLabel.Height + Spacing;
            }
            float buttonsHeight = 0f;
            foreach (UIButton button in buttons)
            {
                buttonsHeight = Mathf.Max(buttonsHeight, button.Height);
            }
            Height = height + buttonsHeight + Insets.bottom;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float top = Insets.top;
            if (titleLabel != null)
            {
                titleLabel.Position = new Vector2(Insets.left, top);
                top = titleLabel.Bottom + Spacing;
            }
            if (messageLabel != null)
            {
                messageLabel.Position = new Vector2(Insets.left, top);
            }
            float right = Width - Insets.right;
            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                buttons[i].Right = right;
                buttons[i].Bottom = Height - Insets.bottom;
                right = buttons[i].Left - Spacing;
            }
        }

        private float ButtonsWidth()
        {
            float width = 0f;
            foreach (UIButton button in buttons)
            {
                width += button.Width;
            }
            return width + Spacing * Mathf.Max(0, buttons.Count - 1);
        }
    }
}
