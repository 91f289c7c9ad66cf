/*
 * Draws a fixed-width marketing dialog with a status icon, title, message, up to two action
 * buttons and a round close button. SetData takes a view model, clears earlier actions, adds the
 * secondary and then the primary action, fills the texts, picks the icon from Success and sizes
 * the dialog. AdjustHeight sums the visible parts and drops the icon when it would push the height
 * past 615; LayoutChildren then stacks the icon, title, message and buttons from the top inset.
 * Button clicks, the close button and Escape raise the public callbacks, and SetNavigation links
 * these buttons for directional input.
 */
using System;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using IconPosition = PeldaRia.UI.IconPosition;
using UnityEngine.Events;

namespace Sydenor.UI.Dialog.Marketing
{
    public class IconMarketingDialog : UIDialog, IEscapeHandler
    {
        /// <summary>
        /// Built from a const, so the value already exists when this static field is initialised.
        /// </summary>
        private static readonly Insets DefaultInsets = new Insets(DefaultSpacing);

        private const string CloseButtonIconPath = "Images/Common/close-segmentation";
        private const string CloseButtonShadowPath = "Images/Common/buttonShadow";
        private const string LinkIconPath = "Images/Workouts/Icons/icon-launch";
        private const string SuccessIconPath = "Images/Workouts/Icons/icon-info";
        private const string ErrorIconPath = "Images/Workouts/Icons/icon-error";

        /// <summary>
        /// Spacing between blocks and the title font size both use this 32.
        /// </summary>
        private const float DefaultSpacing = 32;
        private const float DefaultMaxWidth = 640;
        /// <summary>
        /// Upper bound that AdjustHeight tests before keeping the icon; the dialog itself is not
        /// clamped to it.
        /// </summary>
        private const float DefaultMaxHeight = 615;
        
        /// <summary>
        /// Gap between title and message; the message-to-buttons gap uses Spacing (32) instead.
        /// </summary>
        private const float SmallSpacing = 8;

        protected UIImage buttonShadowImage;
        protected UIButton closeButton;
        protected UIImage icon;

        public Action<IconMarketingDialog> CloseButton { get; set; }

        public Action<IconMarketingDialog> PrimaryButton { get; set; }

        public Action<IconMarketingDialog> SecondaryButton { get; set; }

        public IMarketingDialogViewModel ViewModel { get; private set; }

        /// <summary>
        /// Read by SetIcon during SetData, so it must be set before SetData for the icon to match.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Always true, and OnEscape acts as a close-button click.
        /// </summary>
        public bool BlockEscape => true;

        protected override void Initialize()
        {
            base.Initialize();
            
            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            MaxWidth = DefaultMaxWidth;
            BackgroundColor = Colors.White;
            SetCornerRadius(16);

            buttonShadowImage = UIRect.Create<UIImage>(transform, "buttonShadowImage");
            buttonShadowImage.Size = new Vector2(65, 65);
            // The shadow and the close button are centred on the same point in LayoutChildren, so
            // the semi-transparent shadow sits behind the button.
            buttonShadowImage.Sprite = Resources.Load<Sprite>(CloseButtonShadowPath);
            buttonShadowImage.Color = new Color(1, 1, 1, 0.3f);

            icon = UIRect.Create<UIImage>(transform, "icon");
            icon.Size = new Vector2(40, 40);

            closeButton = UIRect.Create<UIButton>(transform, "closeButton");
            closeButton.BackgroundColor = Colors.White;
            closeButton.Size = Vector2.one * 40;
            closeButton.SetCornerRadius(closeButton.Width * 0.5f);
            closeButton.Icon = Resources.Load<Sprite>(CloseButtonIconPath);
            // The listener reads the CloseButton property when clicked, so a callback assigned
            // after Initialize is still used; with none assigned the click does nothing.
            closeButton.OnClick.AddListener(() => CloseButton?.Invoke(this));
            closeButton.Image.Color = Colors.Black;
            closeButton.Image.Size = new Vector2(14, 14);

            closeButton.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// A null model is ignored and leaves the current content and actions untouched.
        /// </summary>
        public virtual void SetData(IMarketingDialogViewModel model)
        {
            if (model == null)
            {
                return;
            }

            // Clearing first keeps actions from an earlier SetData call from piling up next to the
            // new ones.
            ClearActions();

            ViewModel = model;

            // The secondary action is added before the primary one, so when both exist the
            // secondary comes first in the action list; LayoutChildren and SetNavigation treat
            // index 0 as the left button and the last as the right one.
            SetSecondaryButton(ViewModel.SecondaryButton);
            SetPrimaryButton(ViewModel.PrimaryButton);
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            SetIcon();
            SetCloseButtonAnalytics(ViewModel.CloseButtonAnalyticsId);
            // Sizing runs last, after the texts, buttons and icon are in place.
            SetPreferredSize();
        }

        private void SetIcon()
        {
            // Success picks a green info icon; false picks an orange-red error icon.
            icon.Sprite = Success
                ? Resources.Load<Sprite>(SuccessIconPath)
                : Resources.Load<Sprite>(ErrorIconPath);
            icon.Color = Success
                ? new Color(0.51f, 0.72f, 0.24f, 1)
                : new Color(0.89f, 0.36f, 0.18f, 1);
        }

        private void SetSecondaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
            {
                return;
            }

            // The click handler reads SecondaryButton when clicked and passes this dialog to it.
            AddAction(CreateDialogActionForButton(marketingButtonModel,
                () => SecondaryButton?.Invoke(this)));
        }

        private void SetPrimaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
            {
                return;
            }

            AddAction(CreateDialogActionForButton(marketingButtonModel,
                () => PrimaryButton?.Invoke(this)));
        }

        private void SetCloseButtonAnalytics(AnalyticsComponentButtonId analyticsId)
        {
            if (analyticsId == null)
            {
                return;
            }

            // Without an id the close button gets no analytics setup.
            closeButton.GetAnalytics().Init(analyticsId);
        }

        private void ClearActions()
        {
            actions.Clear();
            buttons.Clear();
        }

        protected override UILabel CreateTitleLabel()
        {
            var titleLabel = base.CreateTitleLabel();
            titleLabel.Font = Fonts.WorkSansBold;
            titleLabel.Color = Colors.Black;
            titleLabel.FontSize = DefaultSpacing;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            
            return titleLabel;
        }

        protected override UILabel CreateMessageLabel()
        {
            var messageLabel = base.CreateMessageLabel();
            messageLabel.Font = Fonts.Workouts.Roboto400;
            messageLabel.Color = Colors.Workouts.Black72;
            messageLabel.FontSize = 16;
            messageLabel.Alignment = TextAnchor.MiddleLeft;
            messageLabel.TextComponent.lineSpacing = 1.5f;
            
            return messageLabel;
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            var button = base.CreateButton(action);

            SetButtonStyle(button, action.Style);

            // Only actions built with an analytics id get their button's analytics initialised
            // with that id.
            if (action is DialogActionWithAnalytics actionWithAnalytics)
            {
                button.GetAnalytics().Init(actionWithAnalytics.AnalyticsButtonId);
            }

            return button;
        }

        protected override void AdjustHeight()
        {
            // Width is fixed at 640 whatever the content.
            Width = DefaultMaxWidth;

            // Empty texts collapse to zero height, which also removes the spacing after them in
            // the sum below and in LayoutChildren.
            if (string.IsNullOrEmpty(titleLabel.Text))
            {
                titleLabel.Height = 0;
            }

            if (string.IsNullOrEmpty(messageLabel.Text))
            {
                messageLabel.Height = 0;
            }

            if (icon.Hidden)
            {
                icon.Height = 0;
            }

            // Example with top and bottom insets of 32, a 40-high title, a 48-high message and a
            // 44-high button: 32 + 40 + 8 + 48 + 32 + 44 + 32 = 236; the icon check below gives
            // 615 − 236 − 32 = 347 > 0, so the height becomes 236 + 40 + 32 = 308.
            Height = Insets.top + 
                     titleLabel.Height + 
                     (titleLabel.Height > 0 ? SmallSpacing : 0) + 
                     messageLabel.Height + 
                     (messageLabel.Height > 0 ? Spacing : 0) + 
                     (buttons.Count > 0 ? buttons.Max(button => button.Height) : 0) + 
                     Insets.bottom;

            if (icon.Hidden)
            {
                return;
            }

            // The icon is hidden when the height without it is already 583 (615 − 32) or more;
            // once hidden, later passes skip it because of the early return above.
            if (DefaultMaxHeight - Height - Spacing <= 0)
            {
                icon.Hidden = true;
            }
            else
            {
                Height += icon.Height + Spacing;
            }

        }

        protected override void LayoutChildren()
        {
            if (!icon.Hidden)
            {
                icon.Top = Insets.top;
                icon.Left = Insets.left;
                // With the icon shown the title starts Spacing below it; otherwise it starts at
                // the top inset.
                titleLabel.Top = icon.Bottom + Spacing;
            }
            else
            {
                titleLabel.Top = Insets.top;
            }
            
            titleLabel.Left = Insets.left;
            
            messageLabel.Left = Insets.left;
            messageLabel.Top = titleLabel.Bottom + (titleLabel.Height > 0 ? SmallSpacing : 0);

            if (buttons.Count > 0)
            {
                // With two buttons the first goes to the left inset and the last to the right
                // inset; a single button is only right-aligned.
                if (buttons.Count == 2)
                {
                    buttons[0].Left = Insets.left;
                }

                buttons[buttons.Count - 1].Right = Width - Insets.right;
                // Every button shares one top edge, Spacing below the message, or directly below
                // it when the message is empty.
                buttons.ForEach(button => button.Top = messageLabel.Bottom + (messageLabel.Height > 0 ? Spacing : 0));
            }
            
            // The close button and its shadow are centred on the point (Width, 0), so they
            // straddle the dialog's edge.
            closeButton.Center = buttonShadowImage.Center = new Vector2(Width, 0);
        }

        private static DialogAction CreateDialogActionForButton(MarketingButtonViewModel buttonViewModel, Action action)
        {
            // Chooses the action type by whether the button model has an analytics id, so
            // CreateButton can later attach it.
            if (buttonViewModel.AnalyticsId == null)
            {
                return new DialogAction(buttonViewModel.Title, buttonViewModel.ActionStyle, action);
            }

            return new DialogActionWithAnalytics(buttonViewModel.Title, buttonViewModel.ActionStyle, buttonViewModel.AnalyticsId, action);
        }
        
        private static void SetButtonStyle(UIButton button, DialogActionStyle actionStyle)
        {
            ButtonFactory.Workouts.SetStyle(button, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);
            // Destructive actions render as a clear, inset-free button with a trailing launch
            // icon; every other style gets a filled Jonquil background.
            if (actionStyle == DialogActionStyle.Destructive)
            {
                button.Label.Color = Colors.Workouts.Black;
                button.BackgroundColor = Colors.Clear;
                button.LeftInset = button.RightInset = 0;
                button.Icon = Resources.Load<Sprite>(LinkIconPath);
                button.IconPosition = IconPosition.Right;
                button.Image.Size = new Vector2(18, 18);
                button.Image.Color = Colors.Black;
                button.Space = 3;
            }
            else
            {
                button.Label.Color = Colors.Workouts.Black;
                button.BackgroundColor = Colors.Workouts.Jonquil;
            }

            // Width is computed after the label, icon and insets are set, so it matches the final
            // style.
            button.SetPreferredWidth();
        }
        
        /// <summary>
        /// Rebuilds navigation from scratch: the close button is the default node, the right button
        /// is the last (or only) action button, and the left button exists only when there are two.
        /// </summary>
        public void SetNavigation(UINavigation navigation)
        {
            navigation.Deselect();
            navigation.Clear();

            var closeButtonNode = navigation.Add(closeButton.ButtonComponent);
            var rightButtonNode = buttons.Count > 0 ? navigation.Add(buttons[buttons.Count > 1 ? 1 : 0].ButtonComponent) : null;
            var leftButtonNode = buttons.Count > 1 ? navigation.Add(buttons[0].ButtonComponent) : null;
            
            navigation.Default = closeButtonNode;
            
            // Down and Up from the close button both lead to the right button, and from the right
            // button back to close, so vertical moves toggle between the two.
            closeButtonNode.Down(rightButtonNode);

            if (rightButtonNode != null)
            {
                closeButtonNode.Up(rightButtonNode);
                rightButtonNode.Down(closeButtonNode)
                               .Up(closeButtonNode);
            }

            if (leftButtonNode != null)
            {
                // With two buttons, Left from the close button and Left from the right button both
                // reach the left button, and Right from the left button returns to the right one.
                closeButtonNode.Left(leftButtonNode);
                leftButtonNode.Down(closeButtonNode)
                              .Up(closeButtonNode)
                              .Right(rightButtonNode);

                rightButtonNode?.Left(leftButtonNode);
            }

            // Topology is refreshed after every link is set.
            navigation.UpdateTopology();
        }

        void IEscapeHandler.OnEscape()
        {
            // Escape goes through the close button's click event, so the same CloseButton callback
            // runs as for a click.
            closeButton.OnClick.Invoke();
        }
    }
}
