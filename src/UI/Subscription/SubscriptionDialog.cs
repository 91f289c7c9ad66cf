/*
 * Builds a modal subscription dialog with a title, description, green main button,
 * restore-purchase button, and terms-of-use and privacy-policy buttons separated by a small dot.
 * Initialize creates the children and wires their clicks to settable Action properties that are
 * read at click time, so callers may assign them afterwards. LayoutChildren places the buttons on
 * one row when they fit in the dialog width and otherwise stacks them, changing Height. After each
 * layout it asks an enclosing DashboardScreenDesktop, if there is one, to update navigation.
 * Public setters mark NeedsLayoutChildren so that changes trigger a new layout.
 */
using System;
using UnityEngine;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Subscription
{
    public class SubscriptionDialog : BaseDialog
    {
        #region Public properties

        /// <summary>
        /// Updated on every LayoutChildren pass; false until the first layout.
        /// </summary>
        public bool IsVerticalLayout { get; private set; }
        
        public UIButton TermsOfUseButton { get; private set; }

        public UIButton PrivacyPolicyButton { get; private set; }

        public UIButton RestorePurchaseButton { get; private set; }

        public Action RestorePurchaseClickAction { get; set; }

        public Action TermsOfUseAction { get; set; }

        public Action PrivacyPolicyAction { get; set; }

        #endregion

        #region Constants

        /// <summary>
        /// Used only by GetDialogSize; the vertical layout overrides Height with a computed value.
        /// </summary>
        private const int DialogHeight = 256;
        private const int DialogWidth = 430;
        private const int TitleHeight = 56;
        private const int Padding = 20;
        private const int Spacing = 20;

        #endregion

        #region Private fields

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UIView separatorView;
        /// <summary>
        /// Looked up in Start and null when the dialog has no DashboardScreenDesktop parent; layout
        /// then skips the navigation update.
        /// </summary>
        private DashboardScreenDesktop dashboardScreenDesktop;

        #endregion

        #region Unity lifecycle

        protected override void Start()
        {
            base.Start();
            this.dashboardScreenDesktop = GetComponentInParent<DashboardScreenDesktop>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.titleLabel = LabelFactory.Create(this.transform, 16, Fonts.WorkSansBlack);
            this.titleLabel.name = "titleLabel";
            this.titleLabel.Color = Colors.White;
            this.titleLabel.Text = I18n.Other.Get("subscriptionDialogTitle");
            this.titleLabel.Size = new Vector2(DialogWidth, TitleHeight);

            this.descriptionLabel = LabelFactory.Create(this.transform, 14, Fonts.WorkSansBold);
            this.descriptionLabel.name = "descriptionLabel";
            this.descriptionLabel.Color = Colors.White;
            this.descriptionLabel.Text = I18n.Other.Get("subscriptionDialogDescription");
            this.descriptionLabel.TrimSize(350);

            this.separatorView = UIRect.Create<UIView>(parent: this.transform, name: "separatorView");
            // Acts as the separator between the two legal buttons; layout centres it in the
            // 5-pixel gap between them.
            this.separatorView.Size = new Vector2(x: 5, y: 5);
            this.separatorView.BackgroundColor = Colors.White;
            this.separatorView.SetCornerRadius(float.MaxValue);

            this.MainButton = this.CreateMainButton(this.transform);
            this.MainButton.name = nameof(this.MainButton);
            // The action is read when the click happens, so MainButtonClickAction can be assigned
            // after Initialize.
            this.MainButton.OnClick.AddListener(() => this.MainButtonClickAction?.Invoke());

            this.RestorePurchaseButton =
                ButtonFactory.CreateBlue(this.transform, I18n.Other.Get("subscriptionDialogRestorePurchaseButton"), null, ButtonSize.Small, ButtonStyle.Plain);
            this.RestorePurchaseButton.name = nameof(RestorePurchaseButton);
            this.RestorePurchaseButton.OnClick.AddListener(() => this.RestorePurchaseClickAction?.Invoke());
            this.RestorePurchaseButton.MinWidth = 120;
            this.RestorePurchaseButton.LeftInset = 15;
            this.RestorePurchaseButton.RightInset = 15;
            // Preferred widths set here feed the row-fit check in LayoutChildren.
            this.RestorePurchaseButton.SetPreferredWidth();

            this.TermsOfUseButton =
                ButtonFactory.CreateTransparent(this.transform, I18n.Other.Get("termsOfUseLabel"), null, ButtonSize.Small, ButtonStyle.Plain);
            this.TermsOfUseButton.name = nameof(TermsOfUseButton);
            this.TermsOfUseButton.OnClick.AddListener(() => this.TermsOfUseAction?.Invoke());
            this.TermsOfUseButton.MinWidth = 60;
            this.TermsOfUseButton.LeftInset = 6;
            this.TermsOfUseButton.RightInset = 6;
            this.TermsOfUseButton.SetPreferredWidth();

            this.PrivacyPolicyButton =
                ButtonFactory.CreateTransparent(this.transform, I18n.Other.Get("privacyPolicyLabel"), null, ButtonSize.Small, ButtonStyle.Plain);
            this.PrivacyPolicyButton.name = nameof(PrivacyPolicyButton);
            this.PrivacyPolicyButton.OnClick.AddListener(() => this.PrivacyPolicyAction?.Invoke());
            this.PrivacyPolicyButton.MinWidth = 60;
            this.PrivacyPolicyButton.LeftInset = 6;
            this.PrivacyPolicyButton.RightInset = 6;
            this.PrivacyPolicyButton.SetPreferredWidth();

            // With Modal set, SetDialogColors uses black text and separator; the white set here
            // applies only to a non-modal dialog.
            this.Modal = true;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Every child is null-checked, so calling this before Initialize has created them applies
        /// only the base colors.
        /// </summary>
        protected override void SetDialogColors()
        {
            base.SetDialogColors();

            if (this.titleLabel != null)
            {
                this.titleLabel.Color = Modal ? Colors.Black : Colors.White;
            }

            if (this.descriptionLabel != null)
            {
                this.descriptionLabel.Color = Modal ? Colors.Black : Colors.White;
            }
            
            if (this.separatorView != null)
            {
                this.separatorView.BackgroundColor = Modal ? Colors.Black : Colors.White;
            }

            if (this.TermsOfUseButton != null)
            {
                this.TermsOfUseButton.Label.Color = Modal ? Colors.Black : Colors.White60;
            }

            if (this.PrivacyPolicyButton != null)
            {
                this.PrivacyPolicyButton.Label.Color = Modal ? Colors.Black : Colors.White60;
            }
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            // Created with empty text; callers set it through SetSubscribeButtonText.
            return ButtonFactory.CreateGreen(parent, string.Empty);
        }

        #endregion

        #region Public methods

        public void SetSubscribeButtonText(string text)
        {
            this.MainButton.Text = text;
            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Besides visibility, Active selects the layout: an inactive restore button never forces
        /// the vertical layout and lets the text buttons centre.
        /// </summary>
        public void ShowRestoreButton(bool show)
        {
            this.RestorePurchaseButton.Active = show;
            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Fit check example: the space is 430 - 2*20 - separator width 5 = 385; restore 120 +
        /// terms 60 + privacy 60 = 240 fits on one row, while 150 + 130 + 120 = 400 switches to the
        /// vertical layout. The check uses DialogWidth, not the current Width.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var centerX = this.Width/2;
            
            this.titleLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 0, 0, 0);
            this.descriptionLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, TitleHeight, 0, 0);

            if (this.RestorePurchaseButton.Active && this.RestorePurchaseButton.Width + this.TermsOfUseButton.Width + this.PrivacyPolicyButton.Width >
                (DialogWidth - Padding * 2) - this.separatorView.Width)
            {
                // If not enough width for three buttons on the same line, use a vertical layout
                this.IsVerticalLayout = true;
                // Height = 3 * Padding + the heights of title, description and all four buttons,
                // replacing the fixed 256.
                this.Height = Padding * 3 + this.titleLabel.Height + this.descriptionLabel.Height + this.TermsOfUseButton.Height
                    + this.PrivacyPolicyButton.Height + this.RestorePurchaseButton.Height + this.MainButton.Height;
                
                // The two legal buttons are centred as a pair with a 5-pixel gap; the rows are
                // then stacked upward from the bottom: legal row, restore, main button.
                var centerWidth = this.TermsOfUseButton.Width + 5 + this.PrivacyPolicyButton.Width;
                this.TermsOfUseButton.Left = (this.Width - centerWidth) / 2;
                this.TermsOfUseButton.Bottom = this.Height - Padding;
                this.PrivacyPolicyButton.Left = this.TermsOfUseButton.Right + 5;
                this.PrivacyPolicyButton.CenterY = this.TermsOfUseButton.CenterY;
                this.separatorView.CenterX = (this.TermsOfUseButton.Right + this.PrivacyPolicyButton.Left) / 2;
                this.separatorView.CenterY = this.PrivacyPolicyButton.CenterY;
                
                this.RestorePurchaseButton.CenterX = centerX;
                this.RestorePurchaseButton.Bottom = this.TermsOfUseButton.Top - Padding;
                this.MainButton.SetPreferredWidth();
                this.MainButton.Bottom = this.RestorePurchaseButton.Top - Padding;
                this.MainButton.CenterX = centerX;
            }
            else
            {
                // Use a horizontal layout
                this.IsVerticalLayout = false;
                
                this.RestorePurchaseButton.Layout(1.0f, 1.0f, 1.0f, 1.0f, 0, 0, Padding, Padding);

                // The restore button's vertical centre fixes the row for the legal buttons, even
                // when it is inactive.
                var bottomButtonsCenterY = this.RestorePurchaseButton.CenterY;
                // Example with restore hidden: width 430, terms 65, privacy 60 gives Left = (430 -
                // 65 - 60 - 5) / 2 = 150, centring the pair.
                this.TermsOfUseButton.Left = this.RestorePurchaseButton.Active ?
                    Padding :
                    (this.Width - this.TermsOfUseButton.Width - this.PrivacyPolicyButton.Width - 5) / 2;
                this.TermsOfUseButton.CenterY = bottomButtonsCenterY;
                this.PrivacyPolicyButton.Left = this.TermsOfUseButton.Right + 5;
                this.PrivacyPolicyButton.CenterY = bottomButtonsCenterY;
                this.separatorView.CenterX = (this.TermsOfUseButton.Right + this.PrivacyPolicyButton.Left) / 2;
                this.separatorView.CenterY = this.PrivacyPolicyButton.CenterY;
                    
                this.MainButton.SetPreferredWidth();
                this.MainButton.Bottom = this.RestorePurchaseButton.Top - Padding;
                this.MainButton.CenterX = centerX;
            }
            
            // Unity's object truthiness also treats a destroyed parent screen as absent.
            if (this.dashboardScreenDesktop)
            {
                this.dashboardScreenDesktop.UpdateNavigation();
            }
        }
        
        #endregion
    }
}
