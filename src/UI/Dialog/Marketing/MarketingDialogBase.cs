/*
 * Abstract base for marketing dialogs with an image, title, message, up to two action buttons and
 * a round close button. SetData fills everything from an IMarketingDialogViewModel: it clears old
 * actions, adds the secondary and then the primary action, sets the texts, shows or hides the
 * image and sizes the dialog. The image may load later, in which case a one-shot Loaded callback
 * sizes the dialog again. The public callbacks receive this dialog when a button is clicked;
 * LayoutChildren places only the close button, and SetNavigation does nothing unless overridden.
 */
using System;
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
    public abstract class MarketingDialogBase : UIDialog, IEscapeHandler
    {
        /// <summary>
        /// Built from a const, so its value is ready when this static initialiser runs.
        /// </summary>
        private static readonly Insets DefaultInsets = new Insets(DefaultSpacing);

        protected UICachedRawImageView imageView;
        protected UIImage buttonShadowImage;

        private const string CloseButtonIconPath = "Images/Common/close-segmentation";
        private const string CloseButtonShadowPath = "Images/Common/buttonShadow";
        private const string LinkIconPath = "Images/Workouts/Icons/icon-launch";

        private const float DefaultSpacing = 32;
        /// <summary>
        /// Protected and 20 here, unlike the private 8 in IconMarketingDialog.
        /// </summary>
        protected const float SmallSpacing = 20;

        protected UIButton closeButton;

        public Action<MarketingDialogBase> CloseButton { get; set; }

        public Action<MarketingDialogBase> PrimaryButton { get; set; }

        public Action<MarketingDialogBase> SecondaryButton { get; set; }

        public IMarketingDialogViewModel ViewModel { get; private set; }

        /// <summary>
        /// True only when the label exists and has non-empty text.
        /// </summary>
        protected bool IsTitle => titleLabel != null && !string.IsNullOrEmpty(titleLabel.Text);
        
        protected bool IsMessage => messageLabel != null && !string.IsNullOrEmpty(messageLabel.Text);

        /// <summary>
        /// True only when the image view exists and is not hidden; SetImage hides it when the URL
        /// is null.
        /// </summary>
        protected bool IsImage => imageView != null && !imageView.Hidden;

        /// <summary>
        /// Always true; OnEscape acts as a close-button click.
        /// </summary>
        public bool BlockEscape => true;

        protected override void Initialize()
        {
            base.Initialize();
            
            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            BackgroundColor = Colors.White;
            SetCornerRadius(16);

            imageView = UIRect.Create<UICachedRawImageView>(transform, "imageView");
            imageView.SetCornerRadius(8);
            imageView.MaskChildren = true;
            imageView.BackgroundColor = Colors.Gray;
            // The image view's height is fixed at 300 here; its width is not set in this class.
            imageView.Height = 300;

            buttonShadowImage = UIRect.Create<UIImage>(transform, "buttonShadowImage");
            buttonShadowImage.Size = new Vector2(65, 65);
            buttonShadowImage.Sprite = Resources.Load<Sprite>(CloseButtonShadowPath);
            buttonShadowImage.Color = new Color(1, 1, 1, 0.3f);

            closeButton = UIRect.Create<UIButton>(transform, "closeButton");
            closeButton.BackgroundColor = Colors.White;
            closeButton.Size = Vector2.one * 40;
            closeButton.SetCornerRadius(closeButton.Width * 0.5f);
            closeButton.Icon = Resources.Load<Sprite>(CloseButtonIconPath);
            // The listener reads CloseButton at click time, so the callback may be assigned after
            // Initialize; if none is set the click does nothing.
            closeButton.OnClick.AddListener(() => CloseButton?.Invoke(this));
            closeButton.Image.Color = Colors.Black;
            closeButton.Image.Size = new Vector2(14,14);

            closeButton.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// Not virtual, unlike IconMarketingDialog.SetData; a null model leaves the dialog
        /// unchanged.
        /// </summary>
        public void SetData(IMarketingDialogViewModel model)
        {
            if (model == null)
            {
                return;
            }

            ClearActions();

            ViewModel = model;

            // Secondary is added before primary, so with both present the secondary action comes
            // first in the action list.
            SetSecondaryButton(ViewModel.SecondaryButton);
            SetPrimaryButton(ViewModel.PrimaryButton);
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            // SetImage runs before SetPreferredSize, so a hidden image is already known when
            // sizing.
            SetImage(ViewModel.ImageUrl);
            SetCloseButtonAnalytics(ViewModel.CloseButtonAnalyticsId);
            
            // Sizes the dialog with the image's current state; a pending image load resizes it
            // again later.
            SetPreferredSize();
        }

        private void SetImage(Uri url)
        {
            if (url is null)
            {
                // With no URL the image view is hidden and no load is started.
                imageView.Hidden = true;
                return;
            }

            imageView.Hidden = false;
            imageView.Url = url.ToString();

            // If the image is already loaded, the SetPreferredSize at the end of SetData covers it
            // and no callback is set.
            if (!imageView.IsLoaded)
            {
                // The callback resizes once the image arrives, then clears itself so later loads
                // do not trigger another resize.
                imageView.Loaded = () =>
                {
                    SetPreferredSize();
                    imageView.Loaded = null;
                };
            }
        }

        private void SetSecondaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
            {
                return;
            }

            // The handler reads SecondaryButton when clicked and passes this dialog.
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

            // The close button gets analytics only when the view model supplies an id.
            closeButton.GetAnalytics().Init(analyticsId);
        }

        private void ClearActions()
        {
            // Clearing first keeps actions from an earlier SetData call from adding up with the
            // new ones.
            actions.Clear();
            buttons.Clear();
        }

        protected override UILabel CreateTitleLabel()
        {
            var titleLabel = base.CreateTitleLabel();
            titleLabel.Font = Fonts.WorkSansBold;
            titleLabel.Color = Colors.Black;
            // The title font size reuses the 32 spacing value.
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

            // Only buttons created from a DialogActionWithAnalytics get their analytics
            // initialised.
            if (action is DialogActionWithAnalytics actionWithAnalytics)
            {
                button.GetAnalytics().Init(actionWithAnalytics.AnalyticsButtonId);
            }

            return button;
        }

        protected override void LayoutChildren()
        {
            // This override does not call base.LayoutChildren; it only centres the close button
            // and its shadow together on (Width, 0).
            closeButton.Center = buttonShadowImage.Center = new Vector2(Width, 0);
        }

        private static DialogAction CreateDialogActionForButton(MarketingButtonViewModel buttonViewModel, Action action)
        {
            // Picks the plain action when no analytics id is given, since
            // DialogActionWithAnalytics rejects a null id.
            if (buttonViewModel.AnalyticsId == null)
            {
                return new DialogAction(buttonViewModel.Title, buttonViewModel.ActionStyle, action);
            }

            return new DialogActionWithAnalytics(buttonViewModel.Title, buttonViewModel.ActionStyle, buttonViewModel.AnalyticsId, action);
        }

        private static void SetButtonStyle(UIButton button, DialogActionStyle actionStyle)
        {
            ButtonFactory.Workouts.SetStyle(button, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);
            // Destructive actions become a clear, inset-free button with a trailing launch icon;
            // all other styles get a filled Jonquil background.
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

            // Width is computed last so it reflects the final label, icon and insets.
            button.SetPreferredWidth();
        }

        public virtual void SetNavigation(UINavigation navigation)
        {
            // empty by default
        }

        void IEscapeHandler.OnEscape()
        {
            closeButton.OnClick.Invoke();
        }
    }
}
