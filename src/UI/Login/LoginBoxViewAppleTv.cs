/*
 * Apple TV login box: the email and password inputs, remember switch, login button and sign-up
 * block, with no forgotten-password button.
 */
using UnityEngine;

namespace Sydenor.UI.Login
{
	public class LoginBoxViewAppleTv : LoginBoxViewBase
	{
		protected override void InitElements()
		{
			InitCredentialInputs();
			InitRememberCheckbox();
			InitLoginButton();
			InitSignUp();
		}

		protected override void VerticalPosition()
		{
			NameInput.Top = 0;
			// When the email input shows error text, the password input moves down 10 more pixels:
			// 26 below the email input instead of 16.
			PasswordInput.Top = NameInput.Bottom + 16f + (!string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 10 : 0);
			RememberCheckbox.Top = PasswordInput.Bottom + 32f + (!string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 12 : 0);
			RememberLabel.Top = RememberCheckbox.Top;
			LoginButton.Top = RememberCheckbox.Bottom + 32f;
			AreYouNewLabel.Top = LoginButton.Bottom + 80f;
			SignUpButton.Top = AreYouNewLabel.Bottom + 16;
			Height = SignUpButton.Bottom;
		}
	}
}
