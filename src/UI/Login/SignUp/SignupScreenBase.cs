/*
 * Base for platform signup screens. It creates the email, password and confirm-password fields
 * with error labels, the info labels, and the sign-up and login buttons. Layout of these views is
 * not defined here. Awake attaches a SignupScreenController. A sign-up click asks that controller
 * to validate before running sign-up through DoLoginWith. OnValidation turns a validator's
 * per-field messages into field errors, and Update passes each field to RemoveErrorIfFocused every
 * frame.
 */
using System;
using Sydenor.Backend.Login;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login.SignUp
{
    public abstract class SignupScreenBase : BaseSignUpScreen
    {
        protected UIErrorHighlightedInputField emailInput;
        protected UIErrorHighlightedInputField passwordInput;
        protected UIErrorHighlightedInputField confirmPasswordInput;
        protected UILabel alreadySydenorUserLabel;

        protected UILabel tosLabel;

        public UIButton LoginButton { get; private set; }

        public UIButton SignUpButton { get; private set; }

        /// <summary>
        /// Attached in Awake. The sign-up button relies on it for validation and the sign-up call.
        /// </summary>
        public SignupScreenController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Controller = this.AddComponent<SignupScreenController>();
        }

        protected override void Update()
        {
            base.Update();

            // Runs every frame for all three fields, after the base update.
            RemoveErrorIfFocused(emailInput);
            RemoveErrorIfFocused(passwordInput);
            RemoveErrorIfFocused(confirmPasswordInput);
        }

        protected override void Initialize()
        {
            base.Initialize();

            emailInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            emailInput.Height = 44;
            emailInput.PlaceholderText = I18n.Other.Get("signupEmailPlaceholder");
            emailInput.KeyboardType = TouchScreenKeyboardType.EmailAddress;
            emailInput.name = "emailInput";
            emailInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            // The trim width uses the field's width as it stands at creation, with 16 as the
            // second argument.
            emailInput.SetErrorLabelTrimWidthLayout(emailInput.Width, 16);

            passwordInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            passwordInput.Height = 44;
            // The password content type masks the typed characters. The confirm field below is set
            // the same way.
            passwordInput.ContentType = TMPro.TMP_InputField.ContentType.Password;
            passwordInput.PlaceholderText = I18n.Other.Get("signupPasswordPlaceholder");
            passwordInput.name = "passwordInput";
            passwordInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            passwordInput.SetErrorLabelTrimWidthLayout(passwordInput.Width, 16);

            confirmPasswordInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            confirmPasswordInput.Height = 44;
            confirmPasswordInput.ContentType = TMPro.TMP_InputField.ContentType.Password;
            confirmPasswordInput.PlaceholderText = I18n.Other.Get("signupConfirmPasswordPlaceholder");
            confirmPasswordInput.name = "confirmPasswordInput";
            confirmPasswordInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            confirmPasswordInput.SetErrorLabelTrimWidthLayout(confirmPasswordInput.Width, 16);

            alreadySydenorUserLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            alreadySydenorUserLabel.name = "alreadySydenorUserLabel";
            alreadySydenorUserLabel.Text = I18n.Other.Get("signupAlreadySydenorUser");
            alreadySydenorUserLabel.Height = 20;

            tosLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            tosLabel.name = "tosLabel";
            tosLabel.Text = I18n.Other.Get("signupPrivacyPolicyLabel");
            tosLabel.Height = 40;

            // Button captions are upper-cased in code, not in the localized strings.
            SignUpButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("loginSignUpButton").ToUpper(), size: ButtonSize.Plain, style: ButtonStyle.Plain);
            SignUpButton.name = "SignUpButton";
            SignUpButton.Height = 44;
            SignUpButton.OnClick.AddListener(OnSignUpButtonClick);

            LoginButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("loginLoginButton").ToUpper(), Colors.Black50, Colors.White, Colors.White, 2, size: ButtonSize.Plain, style: ButtonStyle.Plain);
            LoginButton.name = "LoginButton";
            LoginButton.Height = 44;
            // The login button closes this signup screen instead of opening a new one.
            LoginButton.OnClick.AddListener(Close);

            WaitingScreen = Create<UIWaitingIndicatorView>(transform, "WaitingScreen");
            WaitingScreen.SetTarget(this);
        }

        /// <summary>
        /// Each field is checked under the keys "email", "password" and "confirmPassword". A null
        /// message clears that field's error, and a non-null one marks the field and shows the
        /// text.
        /// </summary>
        public void OnValidation(SignupInputValidator validator)
        {
            string errorMessage = validator.GetErrorMessage("email");
            emailInput.SetError(errorMessage != null, errorMessage);

            errorMessage = validator.GetErrorMessage("password");
            passwordInput.SetError(errorMessage != null, errorMessage);

            errorMessage = validator.GetErrorMessage("confirmPassword");
            confirmPasswordInput.SetError(errorMessage != null, errorMessage);

            // Lays out immediately so errors shown below the fields are placed right away.
            LayoutChildren();
        }

        public string GetEmail()
        {
            // Returns the raw field text without trimming; the same holds for both password
            // getters.
            return emailInput.Text;
        }

        public string GetPassword()
        {
            return passwordInput.Text;
        }

        public string GetConfirmedPassword()
        {
            return confirmPasswordInput.Text;
        }

        private async void OnSignUpButtonClick()
        {
            // If validation fails, the handler returns before any sign-up request is made.
            if (!Controller.ValidateInputData()) {
                return;
            }

            // The sign-up call is passed to DoLoginWith as a delegate instead of being called
            // directly.
            await DoLoginWith(() => Controller.SignUpAndNavigateToNextScreen());
        }
    }
}
