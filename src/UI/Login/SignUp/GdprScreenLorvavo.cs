/*
 * Builds the consent screen shown after a TG sign-in. It has a panel for users without an account
 * (consent text, a no/yes toggle and a create-account button) and a panel for users who already
 * have one (a login button). Awake attaches the controller that decides what the screen shows.
 * Initialize creates every view, with the new-account title and panel hidden. LayoutChildren
 * either centres the existing-account panel alone or, once ShowNewAccountView has set the flag,
 * places both panels side by side. The Display...Dialog methods open a dialog over the screen
 * whose button quits the application.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.LorvaVo;
using Sydenor.UI.Common;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login.SignUp
{
    public class GdprScreenLorvavo : BaseSignUpScreen
    {
        private UIView newAccountBackgroundView;
        private UIView existingAccountBackgroundView;
        private UIButton closeButton;
        private UILabel newAccountTitleLabel;
        private UILabel gdprTitleLabel;
        private UILabel gdprDescriptionLabel;
        private UIInputField agreeInputField;
        private PeldaRia.UI.ToggleBar.UIToggleBar agreeToggleBar;
        private UIButton createAccountButton;
        private UILabel existingAccountTitleLabel;
        private UILabel existingAccountDescriptionLabel;
        private DialogsView dialogsView;
        /// <summary>
        /// Attached in Awake. The create-account and login buttons call into it, and Initialize
        /// reads its BuildConfig.
        /// </summary>
        private GdprScreenLorvavoController controller;

        /// <summary>
        /// Inner width for labels, the input field and buttons inside each 412-wide panel. Centred
        /// content leaves (412 - 364) / 2 = 24 on each side, which matches RegularSpacing.
        /// </summary>
        private const int ContentWidth = 364;
        private const int RegularSpacing = 24;
        private const int SmallSpacing = 16;
        private const int LargeSpacing = 40;

        /// <summary>
        /// Set only by ShowNewAccountView and never reset here. LayoutChildren uses it to choose
        /// between the two-panel layout and the single centred panel.
        /// </summary>
        private bool showNewAccountView;
        /// <summary>
        /// Public so the controller can attach its own click handler. What this button does depends
        /// on which branch the controller takes after the email check.
        /// </summary>
        public UIButton LoginButton;

        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<GdprScreenLorvavoController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            closeButton = ButtonFactory.Create(transform, size:ButtonSize.Plain, style:ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(25, 25);
            closeButton.Icon = UnityEngine.Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            // The close button exits the application instead of navigating back.
            closeButton.OnClick.AddListener(() => ApplicationUtils.Quit());

            newAccountTitleLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            newAccountTitleLabel.name = "newAccountTitleLabel";
            newAccountTitleLabel.Color = Colors.White;
            newAccountTitleLabel.Alignment = TextAnchor.MiddleCenter;
            // Stays hidden until ShowNewAccountView fills it with the user's name and email.
            newAccountTitleLabel.Hidden = true;

            newAccountBackgroundView = Create<UIView>(transform);
            newAccountBackgroundView.name = "newAccountBackgroundView";
            newAccountBackgroundView.BackgroundColor = Colors.White8;
            newAccountBackgroundView.SetCornerRadius(16);

            gdprTitleLabel = LabelFactory.Create(newAccountBackgroundView.transform, 19, Fonts.WorkSansBlack);
            gdprTitleLabel.name = "gdprTitleLabel";
            gdprTitleLabel.Color = Colors.White;
            gdprTitleLabel.RichText = true;
            gdprTitleLabel.Text = I18n.Other.Get("gdprSydenorLorvavoTitle");
            gdprTitleLabel.Alignment = TextAnchor.MiddleLeft;

            gdprDescriptionLabel = LabelFactory.Create(newAccountBackgroundView.transform, 14, Fonts.WorkSansBold);
            gdprDescriptionLabel.name = "gdprDescriptionLabel";
            gdprDescriptionLabel.Color = Colors.White;
            gdprDescriptionLabel.RichText = true;
            // The two URL arguments are substituted into the localized format string. RichText is
            // enabled so any markup in that string renders.
            gdprDescriptionLabel.Text = I18n.Other.Get("gdprSydenorLorvavoDesciption", "https://links.example/terms-of-use", "https://links.example/privacy-policy");
            gdprDescriptionLabel.Alignment = TextAnchor.MiddleLeft;

            agreeInputField = InputFieldFactory.Create(newAccountBackgroundView.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            agreeInputField.name = "agreeInputField";
            agreeInputField.PlaceholderText = I18n.Other.Get("gdprDoYouAgree");
            // The field takes no raycasts, so it only serves as a backdrop carrying the question
            // as placeholder text. The toggle bar is parented inside it and takes the input.
            agreeInputField.RaycastTarget = false;
            agreeInputField.Height = 44;

            agreeToggleBar = ToggleBarFactory.Create(agreeInputField.transform, new string[] {I18n.General.Get("noButton"), I18n.General.Get("yesButton")});
            agreeToggleBar.name = "agreeToggleBar";
            SetToggleBarStyle(agreeToggleBar);
            // Options are ordered no, yes, so index 1 preselects yes and the create button starts
            // visible. OnToggleValueChange hides the button when index 0 is chosen.
            agreeToggleBar.SelectedIndex = 1;
            agreeToggleBar.OnValueChanged.AddListener(OnToggleValueChange);

            createAccountButton = ButtonFactory.CreateGreen(newAccountBackgroundView.transform, I18n.General.Get("createAccount"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
            createAccountButton.name = "createAccountButton";
            createAccountButton.OnClick.AddListener(() => controller.LoginAndNavigateAsync());
            // In editor builds only the caption changes. The click still runs the same
            // LoginAndNavigateAsync.
            if (controller.BuildConfig.IsEditor)
            {
                createAccountButton.Text = "Fake Credentials";
            }

            // The whole new-account panel starts hidden, and ShowNewAccountView is the only place
            // here that reveals it.
            newAccountBackgroundView.Hidden = true;

            existingAccountBackgroundView = Create<UIView>(transform);
            existingAccountBackgroundView.name = "existingAccountBackgroundView";
            existingAccountBackgroundView.BackgroundColor = Colors.White8;
            existingAccountBackgroundView.SetCornerRadius(16);

            existingAccountTitleLabel = LabelFactory.Create(existingAccountBackgroundView.transform, 19, Fonts.WorkSansBlack);
            existingAccountTitleLabel.Color = Colors.White;
            existingAccountTitleLabel.Text = I18n.Other.Get("lorvavoAlreadyHasAccountTitle");
            existingAccountTitleLabel.Alignment = TextAnchor.MiddleLeft;

            existingAccountDescriptionLabel = LabelFactory.Create(existingAccountBackgroundView.transform, 14, Fonts.WorkSansBold);
            existingAccountDescriptionLabel.Color = Colors.White;
            existingAccountDescriptionLabel.Text = I18n.Other.Get("lorvavoAlreadyHasAccountDescription");
            existingAccountDescriptionLabel.Alignment = TextAnchor.MiddleLeft;

            LoginButton = ButtonFactory.CreateGreen(existingAccountBackgroundView.transform, I18n.Other.Get("loginLoginWithExistingAccountButton"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
            LoginButton.name = "LoginButton";

            // Assigns the inherited WaitingScreen. It is created after the panels, so as a later
            // sibling it draws above them.
            WaitingScreen = Create<UIWaitingIndicatorView>(transform, "WaitingScreen");
            WaitingScreen.SetTarget(this);

            dialogsView = Create<DialogsView>(transform);
            // The full-screen dialogs layer does not take raycasts itself, so while empty it does
            // not block clicks on the panels beneath.
            dialogsView.RaycastTarget = false;
            dialogsView.BackgroundColor = Colors.Black25;
            dialogsView.Z = -10000;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            closeButton.Top = 24;
            closeButton.Right = Width - 30;

            // Labels are trimmed to the content width first, because the panel height below is
            // summed from their resulting heights.
            existingAccountTitleLabel.TrimSize(ContentWidth);
            existingAccountDescriptionLabel.TrimSize(ContentWidth);
            LoginButton.Size = new Vector2(ContentWidth, 44);

            // Height example: a title of 24, a description of 60 and a button of 44 give 24 + 60 +
            // 44 + 72 + 40 = 240. Tracing the tops below gives a title at 24, a description at 72,
            // and a button from 172 to 216, which leaves 24 of padding at the bottom.
            existingAccountBackgroundView.Size = new Vector2(412,
                existingAccountTitleLabel.Height + existingAccountDescriptionLabel.Height + LoginButton.Height + RegularSpacing * 3 + LargeSpacing);

            existingAccountTitleLabel.CenterX = existingAccountBackgroundView.Width / 2;
            existingAccountTitleLabel.Top = RegularSpacing;

            existingAccountDescriptionLabel.CenterX = existingAccountBackgroundView.Width / 2;
            existingAccountDescriptionLabel.Top = existingAccountTitleLabel.Bottom + RegularSpacing;

            LoginButton.CenterX = existingAccountBackgroundView.Width / 2;
            LoginButton.Top = existingAccountDescriptionLabel.Bottom + LargeSpacing;

            // Two-panel layout. The new-account panel's right edge sits at Width/2 - 20 and the
            // existing-account panel's left edge at Width/2 + 20, a 40 gap centred on the screen.
            // With Width 1280, the panels span 208–620 and 660–1072, both with their tops at 248,
            // below the title at 160.
            if (showNewAccountView)
            {
                newAccountTitleLabel.TrimSize(864);
                newAccountTitleLabel.Top = 160;
                newAccountTitleLabel.CenterX = Width / 2;

                existingAccountBackgroundView.Top = 248;
                existingAccountBackgroundView.Left = Width / 2 + 20;

                gdprTitleLabel.TrimSize(ContentWidth);
                gdprDescriptionLabel.TrimSize(ContentWidth);

                agreeInputField.Size = new Vector2(ContentWidth, 44);
                createAccountButton.Size = new Vector2(ContentWidth, 44);
                // The height sums both labels, the 44 field and the 44 button, plus 24 three times
                // (top padding, title-to-description gap, bottom padding), 40 between the
                // description and the field, and 16 between the field and the button.
                newAccountBackgroundView.Size = new Vector2(412, gdprTitleLabel.Height + gdprDescriptionLabel.Height + agreeInputField.Height + createAccountButton.Height + RegularSpacing * 3 + SmallSpacing + LargeSpacing);
                newAccountBackgroundView.Top = 248;
                newAccountBackgroundView.Right = Width / 2 - 20;

                gdprTitleLabel.CenterX = newAccountBackgroundView.Width / 2;
                gdprTitleLabel.Top = RegularSpacing;

                gdprDescriptionLabel.CenterX = newAccountBackgroundView.Width / 2;
                gdprDescriptionLabel.Top = gdprTitleLabel.Bottom + RegularSpacing;

                agreeInputField.CenterX = newAccountBackgroundView.Width / 2;
                agreeInputField.Top = gdprDescriptionLabel.Bottom + LargeSpacing;

                // These coordinates are relative to the input field, which is the toggle bar's
                // parent. The bar is vertically centred with its right edge 8 inside the field.
                agreeToggleBar.CenterY = agreeInputField.Height / 2;
                agreeToggleBar.Right = agreeInputField.Width - 8;

                createAccountButton.CenterX = newAccountBackgroundView.Width / 2;
                createAccountButton.Top = agreeInputField.Bottom + SmallSpacing;
            }
            else
            {
                // Single-panel layout: only the existing-account panel is placed, centred
                // horizontally with its top at 280.
                existingAccountBackgroundView.Top = 280;
                existingAccountBackgroundView.CenterX = Width / 2;
            }

            // The dialogs layer is resized to the whole screen on every layout, so its Black25
            // backdrop covers everything.
            dialogsView.Size = Size;
        }

        /// <summary>
        /// Reveals the new-account title and panel and makes the existing-account button push the
        /// Lorvavo login screen. It sets NeedsLayoutChildren to request a relayout instead of
        /// laying out immediately, so the flag change takes effect on the next layout pass.
        /// </summary>
        public void ShowNewAccountView(String userName, string email)
        {
            showNewAccountView = true;
            newAccountTitleLabel.Hidden = false;
            newAccountTitleLabel.Text = I18n.Other.Get("gdprLorvavoAccountNotFound", userName, email);
            newAccountBackgroundView.Hidden = false;
            LoginButton.OnClick.AddListener(() => controller.NavigateToLoginScreen());
            NeedsLayoutChildren = true;
        }

        private void OnToggleValueChange(int value)
        {
            // Choosing no (index 0) hides the create button, so an account can only be created
            // with yes selected.
            createAccountButton.Hidden = value == 0;
        }

        public void DisplayInvalidGuestSubscriptionDialog()
        {
            // Shown when the user is a B2B guest without an active subscription. The only button
            // quits the application.
            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
            dialog.TitleText = I18n.Other.Get("gdprGuestValidationWarningTitle");
            dialog.DescriptionText = I18n.Other.Get("gdprGuestValidationWarningDescription");
            dialog.MainButton.Text = I18n.Other.Get("gdprLoginUserValidationWarningButton");
            dialog.MainButtonClickAction = () => ApplicationUtils.Quit();
            log.Info("TG guest subscription not valid");
        }

        public void DisplayInvalidUserDialog()
        {
            // Shown when the TG user fails validation. The log line records the user id and email
            // read from TgManager.
            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
            dialog.TitleText = I18n.Other.Get("gdprLoginUserValidationWarningTitle");
            dialog.DescriptionText = I18n.Other.Get("gdprLoginUserValidationWarningDescription");
            dialog.MainButton.Text = I18n.Other.Get("gdprLoginUserValidationWarningButton");
            dialog.MainButtonClickAction = () => ApplicationUtils.Quit();
            log.Info("TG user not valid, userId: " + TgManager.UserId() + ", userEmail: " + TgManager.UserEmail());
        }

        public void DisplayInvalidLoginDialog(TgLoginStatus loginStatus)
        {
            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
            dialog.TitleText = I18n.Other.Get("gdprLoginUserValidationWarningTitle");
            // B2CNotLogged is the only expected status. Any other status logs a warning, but the
            // dialog still shows the same description text.
            switch (loginStatus)
            { 
                case TgLoginStatus.B2CNotLogged:
                    log.Info($"TG login not valid: {loginStatus}");
                    dialog.DescriptionText = I18n.Other.Get("gdprLoginUserValidationWarningDescription");
                    break;
                default:
                    log.Warn($"TG login {nameof(DisplayInvalidLoginDialog)} error, invalid status to show dialog: {loginStatus}");
                    dialog.DescriptionText = I18n.Other.Get("gdprLoginUserValidationWarningDescription");
                    break;
            }
            dialog.MainButton.Text = I18n.Other.Get("gdprLoginUserValidationWarningButton");
            dialog.MainButtonClickAction = () => ApplicationUtils.Quit();
        }
    }
}
