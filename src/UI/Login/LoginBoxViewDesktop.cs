/*
 * Desktop login box that adds a forgotten-password link on the remember-me row. It also adds
 * Enter-key handling: Enter in the email field moves focus to the password field, and Enter in the
 * password field submits through DoLogin.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Login
{
	public class LoginBoxViewDesktop : LoginBoxViewBase
	{
		public UIButton ForgottenPassword;

		protected override void InitElements()
		{
			InitCredentialInputs();
			InitRememberCheckbox();
			InitLoginButton();
			InitForgottenPasswordButton();
			InitSignUp();
		}

		protected override void InitCredentialInputs()
		{
			base.InitCredentialInputs();

			// The focused flag must be true before the handler acts, so Enter is ignored when the
			// field does not report focus.
			NameInput.OnEnterPressed.AddListener(focused =>
			{
				if (focused)
				{
					// The null-conditional skips the focus move when no EventSystem is active.
					EventSystem.current?.SetSelectedGameObject(PasswordInput.gameObject);
				}
			});

			PasswordInput.OnEnterPressed.AddListener(focused =>
			{
				if (focused)
				{
					DoLogin();
				}
			});
		}

		protected void InitForgottenPasswordButton()
		{
			ForgottenPassword = ButtonFactory.Create(transform, I18n.Other.Get("loginForgottenPasswordButton"));
			ForgottenPassword.BackgroundColor = Colors.Clear;
			ForgottenPassword.Label.Color = Colors.White;
			ForgottenPassword.Label.FontSize = 14;
			ForgottenPassword.Height = 24;
			// The radius is half the 24-pixel height, which is 12, so the corners are fully
			// rounded.
			ForgottenPassword.CornerRadius = Vector4.one * (ForgottenPassword.Height * 0.5f);
			ForgottenPassword.Space = 9;
			ForgottenPassword.OnClick.AddListener(() =>
			{
				ForgottenPasswordButtonClicked?.Invoke();
			});
		}

		protected override void VerticalPosition()
		{
			NameInput.Top = 0;
			PasswordInput.Top = NameInput.Bottom + 16f + (!string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 10 : 0);
			RememberCheckbox.Top = PasswordInput.Bottom + 32f + (!string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 12 : 0);
			RememberLabel.Top = RememberCheckbox.Top;
			LoginButton.Top = RememberCheckbox.Bottom + 32f;
			// Centering on the remember label and aligning to the email input's right edge puts
			// the link on the switch's row, at the far side.
			ForgottenPassword.CenterY = RememberLabel.CenterY;
			ForgottenPassword.Right = NameInput.Right;
			AreYouNewLabel.Top = LoginButton.Bottom + 80f;
			SignUpButton.Top = AreYouNewLabel.Bottom + 16f;
			Height = SignUpButton.Bottom;
		}

		protected override void UpdateInnerWidth()
		{
			base.UpdateInnerWidth();
			
			// The width shrinks to the label text, so the right alignment in VerticalPosition
			// makes the text end at the inputs' right edge.
			ForgottenPassword.Width = ForgottenPassword.Label.GetTrimmedSize().x;
		}
	}
}
