using System;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

namespace Sydenor.UI.Login
{
	/// <summary>
	/// Abstract login form. Initialize calls the subclass's InitElements, which builds controls
	/// through the protected Init helpers. LayoutChildren then sets sizes and left edges in
	/// UpdateInnerWidth before the subclass stacks the controls in VerticalPosition. Value changes
	/// in the inputs and OnValidation trigger a layout again. User actions leave the view only
	/// through the public Action fields, which the owner assigns.
	/// </summary>
	public abstract class LoginBoxViewBase : UIView
	{
		/// <summary>
		/// Shared height of the inputs, the login button and the sign-up button.
		/// </summary>
		protected const int InputHeight = 48;

		/// <summary>
		/// Receives the trimmed email text, the raw password and the remember flag.
		/// </summary>
		public Action<string, string, bool> LoginButtonClicked;
		/// <summary>
		/// This base never invokes it; LoginBoxViewDesktop raises it from its forgotten-password
		/// button.
		/// </summary>
		public Action ForgottenPasswordButtonClicked;
		public Action SignUpButtonClicked;

		/// <summary>
		/// Any of these may stay null if a subclass's InitElements skips its Init helper.
		/// LoginBoxViewLorvavo creates only the inputs and the login button.
		/// </summary>
		public UIErrorHighlightedInputField NameInput;
		public UIErrorHighlightedInputField PasswordInput;
		public UISwitch RememberCheckbox;
		public UILabel RememberLabel;
		public UIButton LoginButton;
		public UILabel AreYouNewLabel;
		public UIButtonWithBorder SignUpButton;

		/// <summary>
		/// Must create at least NameInput, PasswordInput and LoginButton, because UpdateInnerWidth
		/// uses them without null checks.
		/// </summary>
		protected abstract void InitElements();
		protected abstract void VerticalPosition();
		
		protected override void Initialize()
		{
			base.Initialize();
			InitElements();
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Widths and heights come first because VerticalPosition reads each control's Bottom.
			// That depends on the heights UpdateInnerWidth assigns, such as InputHeight.
			UpdateInnerWidth();
			VerticalPosition();
		}

		protected virtual void InitCredentialInputs()
		{
			NameInput = InputFieldFactory.CreateErrorHighlighted(transform, alignment: TextAnchor.MiddleLeft);
			NameInput.name = nameof(NameInput);
			// Every edit re-stacks the controls, so spacing follows the current error label state
			// without a full layout.
			NameInput.OnValueChanged.AddListener((_) => VerticalPosition());
			NameInput.PlaceholderText = I18n.Other.Get("signupEmailPlaceholder");

			PasswordInput = InputFieldFactory.CreateErrorHighlighted(transform, alignment: TextAnchor.MiddleLeft);
			PasswordInput.name = nameof(PasswordInput);
			PasswordInput.OnValueChanged.AddListener((_) => VerticalPosition());
			PasswordInput.PlaceholderText = I18n.Other.Get("loginPasswordField");

			// Masks the typed password.
			PasswordInput.ContentType = TMP_InputField.ContentType.Password;
		}
		
		protected void InitRememberCheckbox()
		{
			RememberCheckbox = ToggleFactory.CreateSwitch(transform, nameof(RememberCheckbox));
			// Placeholder position only; UpdateInnerWidth and VerticalPosition later set its left
			// and top.
			RememberCheckbox.Position = new Vector2(100, 100);
			RememberCheckbox.Size = new Vector2(42, 24);
			// A radius of 12 is half the 24-pixel height, so the switch is pill-shaped. The
			// 20-pixel handle leaves 2 pixels above and below.
			RememberCheckbox.SetCornerRadius(12);
			RememberCheckbox.Handle.Size = new Vector2(20, 20);
			// Remember-me starts switched on.
			RememberCheckbox.IsOn = true;

			RememberLabel = LabelFactory.Create(transform, I18n.Other.Get("loginRememberMeCheckbox"));
			RememberLabel.name = nameof(RememberLabel);
			RememberLabel.FontSize = 14;
			// Matching the switch height lets the label share the switch's Top and still line up.
			RememberLabel.Height = RememberCheckbox.Height;
			RememberLabel.TrimSize();
			RememberLabel.Alignment = TextAnchor.MiddleLeft;
		}

		protected void InitLoginButton()
		{
			LoginButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("loginLoginButton").ToUpper());
			LoginButton.name = nameof(LoginButton);
			LoginButton.OnClick.AddListener(DoLogin);
		}

		protected void InitSignUp()
		{
			AreYouNewLabel = LabelFactory.Create(transform, 14);
			AreYouNewLabel.name = nameof(AreYouNewLabel);
			AreYouNewLabel.Text = I18n.Other.Get("loginNewToSydenor");
			AreYouNewLabel.Height = 20;

			SignUpButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("loginSignUpButton").ToUpper());
			SignUpButton.name = nameof(SignUpButton);
			SignUpButton.Height = InputHeight;
			SignUpButton.OnClick.AddListener(
				() =>
				{
					SignUpButtonClicked?.Invoke();
				});
		}
		

		/// <summary>
		/// The null checks cover subclasses that skip the optional controls. With the switch 42
		/// wide at left 0, its label starts at 42 + 8 = 50.
		/// </summary>
		protected virtual void UpdateInnerWidth()
		{
			NameInput.Width = Width;
			NameInput.Height = InputHeight;
			NameInput.Left = 0;

			PasswordInput.Width = Width;
			PasswordInput.Height = InputHeight;
			PasswordInput.Left = 0;

			LoginButton.Width = Width;
			LoginButton.Height = InputHeight;
			LoginButton.Left = 0;

			if (AreYouNewLabel != null)
			{
				AreYouNewLabel.Width = Width;
				AreYouNewLabel.Left = 0;
			}
			
			if (SignUpButton != null)
			{
				SignUpButton.Width = Width;
				SignUpButton.Left = 0;
			}

			if (RememberCheckbox != null && RememberLabel != null)
			{
				RememberCheckbox.Left = 0;
				RememberLabel.Left = RememberCheckbox.Right + 8;
			}
		}

		public void OnValidation(InputValidator validator)
		{
			// A null message means the field passed validation, so its error state is cleared. Any
			// message turns the highlight on and shows the text.
			string errorMessage = validator.GetErrorMessage("username");
			NameInput.SetError(errorMessage != null, errorMessage);
			errorMessage = validator.GetErrorMessage("password");
			PasswordInput.SetError(errorMessage != null, errorMessage);

			// A full layout is needed because setting or clearing an error changes the vertical
			// offsets computed in VerticalPosition.
			LayoutChildren();
		}
		
		protected virtual void DoLogin()
		{
			// Only the email is trimmed; spaces in the password are sent as typed.
			LoginButtonClicked?.Invoke(NameInput.Text.Trim(), PasswordInput.Text,
				RememberCheckbox.IsOn);
		}
	}
}
