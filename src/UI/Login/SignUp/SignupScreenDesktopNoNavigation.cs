/*
 * Lays out the desktop sign-up form as a single column centered horizontally, with inputs and
 * buttons at a fixed width of 335 stacked down from the logo.
 */
namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenDesktopNoNavigation : SignupScreenBase
    {
        const int InputWidth = 335;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // sydenor logo
            SydenorLogoImage.Layout(0.5f, 0, 0.5f, 0, 0, 80, 0, 0);

            // email input
            emailInput.Width = InputWidth;
            // The error label's trim width is taken from the input's width, so the width must be
            // assigned first.
            emailInput.SetErrorLabelTrimWidthLayout(emailInput.Width);
            emailInput.CenterX = CenterX;
            emailInput.Top = SydenorLogoImage.Bottom + 64;

            // password input
            passwordInput.Width = InputWidth;
            passwordInput.SetErrorLabelTrimWidthLayout(passwordInput.Width);
            passwordInput.CenterX = CenterX;
            // The gap below a field is its error label's height when that label is showing and 16
            // otherwise: a visible 20-high error label gives a 20 gap, a hidden one gives 16.
            passwordInput.Top = emailInput.Bottom + (emailInput.ErrorLabel.Active ? emailInput.ErrorLabel.Height : 16);

            // confirmed password input
            confirmPasswordInput.Width = InputWidth;
            confirmPasswordInput.SetErrorLabelTrimWidthLayout(confirmPasswordInput.Width);
            confirmPasswordInput.CenterX = CenterX;
            confirmPasswordInput.Top = passwordInput.Bottom + (passwordInput.ErrorLabel.Active ? passwordInput.ErrorLabel.Height : 16);
            
            // terms of services
            tosLabel.Width = Width - 40;
            tosLabel.CenterX = CenterX;
            // Below the confirmation field, a visible error adds 16 on top of the label height, so
            // a 20-high label gives a 36 gap.
            tosLabel.Top = confirmPasswordInput.Bottom + (confirmPasswordInput.ErrorLabel.Active ? confirmPasswordInput.ErrorLabel.Height + 16 : 16);
            
            // sign up button
            SignUpButton.Width = InputWidth;
            SignUpButton.CenterX = CenterX;
            // The sign-up button, the prompt label and the login button follow at fixed gaps of
            // 16, 64 and 16.
            SignUpButton.Top = tosLabel.Bottom + 16;
            
            // Already Sydenor user? label
            alreadySydenorUserLabel.Width = Width;
            alreadySydenorUserLabel.CenterX = CenterX;
            alreadySydenorUserLabel.Top = SignUpButton.Bottom + 64;
            
            // login button
            LoginButton.Width = InputWidth;
            LoginButton.CenterX = CenterX;
            LoginButton.Top = alreadySydenorUserLabel.Bottom + 16;
        }

        // calculate top inset to center view
        float GetTopInset()
        {
            var content = emailInput.Height + 80 + passwordInput.Height + confirmPasswordInput.Height + alreadySydenorUserLabel.Height + LoginButton.Height + tosLabel.Height + SignUpButton.Height;
            return (Height - content) / 2;
        }
    }
}
