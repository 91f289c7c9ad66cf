/*
 * Builds the shared login screen. Subclasses supply the user list and the login box, and
 * Initialize connects their callbacks to a LoginScreenController that Awake adds. Initialize also
 * creates the version label, the optional Apple and Facebook buttons with their label, and the
 * language dropdown. LayoutChildren then places everything, packing the social buttons leftward
 * from the bottom-right corner. Each login action passes a lambda calling the controller to
 * DoLoginWith.
 */
using System;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Login.AuthProvider;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Login
{
    public abstract class LoginScreenBase : BaseSignUpScreen
    {
        /// <summary>
        /// Set in Awake and dereferenced throughout Initialize, so it has to exist before
        /// Initialize runs.
        /// </summary>
        protected LoginScreenController ScreenController;

        protected UserListViewBase UserList;
        protected UILabel          VersionLabel;
        protected LoginBoxViewBase LoginBox;
        protected UILabel          SocialsLabel;
        protected UIButton         AppleButton;
        protected UIButton         FacebookButton;

        protected UIDropdown LanguageDropdown;

        /// <summary>
        /// Caps VisiblePageCount in LayoutChildren. With 7 saved users, only 5 pages are visible at
        /// once.
        /// </summary>
        public const int MaxUsersOnScreen = 5;

        /// <summary>
        /// Called once in Initialize, after the user list has been created and wired.
        /// </summary>
        protected abstract LoginBoxViewBase CreateLoginBox();

        protected abstract UserListViewBase CreateUserList();

        /// <summary>
        /// Distances from the right and bottom edges at which the rightmost social button is
        /// placed.
        /// </summary>
        protected float SocialsRightInset  = 32;
        protected float SocialsBottomInset = 32;

        protected override void Awake()
        {
            base.Awake();
            ScreenController = AddComponent<LoginScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Both hooks push the validator's state into the login box, so its validation display
            // is refreshed when an email attempt starts and again when it fails.
            ScreenController.LoginWithEmailStarted = () => { LoginBox.OnValidation(ScreenController.LoginInputValidator); };
            ScreenController.LoginWithEmailFailed  = () => { LoginBox.OnValidation(ScreenController.LoginInputValidator); };

            UserList = CreateUserList();

            UserList.UserSelected = OnUserSelected;
            UserList.UserRemoved  = OnUserRemoved;
            // LayoutChildren replaces this height with 80.
            UserList.Height       = 126;
            UserList.PageInsets   = new Insets(2, 0, 2, 0);

            // The social button listeners below read LoginBox.RememberCheckbox when clicked, and
            // InitLoginBox assigns into LoginBox, so it must be created here first.
            LoginBox = CreateLoginBox();
            InitLoginBox();

            // Version Label
            VersionLabel = Factories.LabelFactory.Create(transform, "v" + Backend.Settings.AppConfig.Version);
            VersionLabel.name = nameof(VersionLabel);
            VersionLabel.Alignment = TextAnchor.UpperRight;
            VersionLabel.Font = Fonts.WorkSansBlack;
            VersionLabel.Width = 150;

            // Socials Label
            SocialsLabel = Factories.LabelFactory.Create(transform);
            SocialsLabel.name = nameof(SocialsLabel);
            SocialsLabel.Text = I18n.Other.Get("loginJoinWith");
            SocialsLabel.Size = new Vector2(300, 20);
            SocialsLabel.Alignment = TextAnchor.MiddleRight;

            // The button is created only on supported platforms and otherwise stays null.
            // LayoutChildren and the SocialsLabel check below depend on that null.
            if (AuthProviderFactory.IsAppleLoginSupported)
            {
                AppleButton = Factories.ButtonFactory.CreateSocials(transform, Colors.White,
                    Colors.Black, Colors.Black, Colors.White, 1,
                    Resources.Load<Sprite>("Images/Icons/icon-apple"),
                    new Vector2(13f, 13f));
                AppleButton.name = nameof(AppleButton);
                // The checkbox is read when the button is clicked, so the login uses the current
                // remember state rather than its state at creation.
                AppleButton.OnClick.AddListener(() => OnAppleButtonClick(LoginBox.RememberCheckbox.IsOn));
            }

            if (AuthProviderFactory.IsFacebookAuthSupported)
            {
                FacebookButton = Factories.ButtonFactory.CreateSocials(transform, Colors.White,
                    Colors.Facebook, Colors.Facebook, Colors.White, 1,
                    Resources.Load<Sprite>("Images/Icons/icon-facebook"),
                    new Vector2(6, 12));
                FacebookButton.name = nameof(FacebookButton);
                FacebookButton.OnClick.AddListener(() => OnFacebookButtonClick(LoginBox.RememberCheckbox.IsOn));
            }

            LanguageDropdown =
                DropdownFactory.Create(RectTransform, "LanguageDropdown", ButtonSize.Plain);
            LanguageDropdown.SetItems(I18n.Instance.SupportedLangLongs);
            // Array.IndexOf returns -1 when the current language is missing from the list, and
            // that value is assigned unchanged.
            LanguageDropdown.SelectedIndex =
                Array.IndexOf(I18n.Instance.SupportedLangLongs, I18n.Instance.LangLong);
            LanguageDropdown.SetScale(0.73f);
            LanguageDropdown.BorderColor = Colors.White;
            LanguageDropdown.BorderWidth = 1f;
            // The controller turns the selected index into a language by indexing
            // I18n.SupportedLangs. This relies on SupportedLangs and SupportedLangLongs sharing
            // the same order.
            LanguageDropdown.OnValueChanged
                .AddListener(ScreenController.LanguageChanged);
            
            // With neither provider supported, the "join with" label has nothing to introduce.
            if (AppleButton == null && FacebookButton == null)
            {
                SocialsLabel.Hidden = true;
            }

            WaitingScreen = Create<UIWaitingIndicatorView>(transform, "WaitingScreen");
            (WaitingScreen as UIWaitingIndicatorView)?.SetTarget(this);
        }

        /// <summary>
        /// The controller calls this after a failed login by user ID. The list is reloaded before
        /// the relayout flag is set.
        /// </summary>
        public void ReloadUserList()
        {
            UserList.ReloadUsers();

            OnUserReload();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Anchored to the top-right corner.
            VersionLabel.Layout(1.0f, 0.0f, 1.0f, 0.0f, 0, 30, 29, 0);

            LanguageDropdown.Position = new Vector2(40, 40);

            // For example, with 3 saved users and a PageInsets.leftRight of 4, pageWidth is 72,
            // VisiblePageCount is 3 and Width becomes min(Width, 216). The list then shrinks to
            // fit its users.
            UserList.VisiblePageCount = Mathf.Min(MaxUsersOnScreen, UserList.PageCount);
            var pageWidth = 68 + UserList.PageInsets.leftRight;
            UserList.Width = Mathf.Min(Width, UserList.VisiblePageCount * pageWidth);
            UserList.Height = 80;
            // Centered horizontally and offset 192 from the top. This is the same Top value the
            // Apple TV subclass sets.
            UserList.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 192, 0, 0);

            LoginBox.Top = 288;
            LoginBox.CenterX = Width / 2f;

            // socialsRight moves leftward: each placed button sets it to that button's Left minus
            // a 16 gap. For example, with Width 1280 and a 40-wide Facebook button, Facebook spans
            // 1208–1248 and the next element ends at 1192.
            var socialsRight = Width - SocialsRightInset;

            if (FacebookButton != null)
            {
                FacebookButton.Right = socialsRight;
                FacebookButton.Bottom = Height - SocialsBottomInset;

                socialsRight = FacebookButton.Left - 16;
            }

            if (AppleButton != null)
            {
                AppleButton.Right = socialsRight;
                AppleButton.Bottom = Height - SocialsBottomInset;
                socialsRight = AppleButton.Left - 16;
            }

            if (FacebookButton != null || AppleButton != null)
            {
                // The label is vertically aligned with whichever button exists, preferring
                // Facebook.
                SocialsLabel.CenterY = FacebookButton != null
                    ? FacebookButton.CenterY
                    : AppleButton.CenterY;
                SocialsLabel.Right = socialsRight;
            }
            else
            {
                // With no social buttons, the label is parked at UIRect.InactivePosition.
                SocialsLabel.Position = UIRect.InactivePosition;
            }
        }

        /// <summary>
        /// Removing a user changes PageCount, so only a relayout is needed to recompute the list
        /// width.
        /// </summary>
        protected virtual void OnUserRemoved(int userId)
        {
            OnUserReload();
        }

        protected virtual void OnUserReload()
        {
            // The flag makes LayoutChildren rerun, which recomputes VisiblePageCount and the list
            // width.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Forgotten-password and sign-up go straight to the controller. Login goes through
        /// OnLoginButtonClicked so that it passes through DoLoginWith.
        /// </summary>
        private void InitLoginBox()
        {
            // Login box
            LoginBox.LoginButtonClicked = OnLoginButtonClicked;
            LoginBox.ForgottenPasswordButtonClicked = ScreenController.ForgottenPassword;
            LoginBox.SignUpButtonClicked = ScreenController.ShowSignUp;
            LoginBox.Width = 335;
        }

        /// <summary>
        /// Each of these handlers passes DoLoginWith a lambda, so the controller call starts inside
        /// DoLoginWith rather than here.
        /// </summary>
        private async void OnUserSelected(int userId)
        {
            await DoLoginWith(() => ScreenController.LoginWithId(userId));
        }

        private async void OnLoginButtonClicked(string username, string password, bool rememberMe)
        {
            await DoLoginWith(() => ScreenController.LoginWithEmail(username, password, rememberMe));
        }
        
        private async void OnAppleButtonClick(bool rememberMe)
        {
            await DoLoginWith(() => ScreenController.SignInWithApple(rememberMe));
        }

        private async void OnFacebookButtonClick(bool rememberMe)
        {
            await DoLoginWith(() => ScreenController.SingInWithFacebook(rememberMe));
        }
    }
}
