/*
 * Mobile login box that runs the desktop layout first and then re-stacks the controls. Each error
 * label is fitted to its input width, and its real height is added below the input. The
 * forgotten-password link drops under the remember label when the row is too narrow.
 */
using PeldaRia.Utils;

namespace Sydenor.UI.Login
{
	public class LoginBoxViewMobile : LoginBoxViewDesktop
	{
		protected override void VerticalPosition()
		{
			base.VerticalPosition();

			NameInput.Top = 0;
			NameInput.SetErrorLabelTrimWidthLayout(NameInput.Width, 16);
			
			// The actual error label height is used instead of the fixed 10- and 12-pixel offsets
			// of the desktop layout, because trimmed error text can wrap to several lines.
			PasswordInput.Top = NameInput.Bottom + 16f + (NameInput.ErrorLabel.Active ? NameInput.ErrorLabel.Height : 0);
			PasswordInput.SetErrorLabelTrimWidthLayout(PasswordInput.Width, 16);

			RememberCheckbox.Top = PasswordInput.Bottom + 16f + (PasswordInput.ErrorLabel.Active ? PasswordInput.ErrorLabel.Height : 0);
			RememberLabel.CenterY = RememberCheckbox.CenterY;
			// The row check compares label plus link width with the input width, minus the switch
			// and 15 pixels. For example, with input 300 and switch 42 there are 243 pixels free.
			// A 120-pixel label plus a 140-pixel link makes 260, so the link moves below the
			// label.
			if (RememberLabel.Width + ForgottenPassword.Width > PasswordInput.Width - RememberCheckbox.Width - 15f)
			{
				ForgottenPassword.Top = RememberLabel.Bottom;
			}
			else
			{
				ForgottenPassword.CenterY = RememberCheckbox.CenterY;
			}

			// The login button always follows the link's bottom, so it stays below the link in
			// either row arrangement.
			LoginButton.Top = ForgottenPassword.Bottom + 16f;

			AreYouNewLabel.Top = LoginButton.Bottom + 48f;
			SignUpButton.Top = AreYouNewLabel.Bottom + 16;
			// Height extends to the sign-up button, so all elements fall inside this height.
			Height = SignUpButton.Bottom;
		}

		protected override void UpdateInnerWidth()
		{
			base.UpdateInnerWidth();

			ForgottenPassword.Width = ForgottenPassword.Label.GetTrimmedSize().x;
		}
	}
}
