/*
 * Minimal login box with only the email and password inputs and the login button. It uses the same
 * Enter-key flow as the desktop box, and login always asks to be remembered.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Login
{
	public class LoginBoxViewLorvavo : LoginBoxViewBase
	{
		protected override void InitElements()
		{
			InitCredentialInputs();
			InitLoginButton();
		}
		
		protected override void InitCredentialInputs()
		{
			base.InitCredentialInputs();

			NameInput.OnEnterPressed.AddListener(focused =>
			{
				if (focused)
				{
					EventSystem.current?.SetSelectedGameObject(PasswordInput.gameObject);
				}
			});

			// Enter in the password field submits only while the field reports focus.
			PasswordInput.OnEnterPressed.AddListener(focused =>
			{
				if (focused)
				{
					DoLogin();
				}
			});
		}
		
		protected override void VerticalPosition()
		{
			NameInput.Top = 0;
			PasswordInput.Top = NameInput.Bottom + 16f + (!string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 10 : 0);
			LoginButton.Top = PasswordInput.Bottom + 32f + (!string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 12 : 0);
			// The box ends at the login button, since there is no remember row or sign-up block.
			Height = LoginButton.Bottom;
		}

		/// <summary>
		/// There is no remember switch here, so the remember flag is always passed as true.
		/// </summary>
		protected override void DoLogin()
		{
			LoginButtonClicked?.Invoke(NameInput.Text.Trim(), PasswordInput.Text,
				true);
		}
	}
}
