/*
 * Lays out the sign-up form for portrait phones. The inputs, terms text and sign-up button stack
 * down from the logo at the full width minus 40. The login button is placed with Layout, and the
 * prompt label sits 16 above it.
 */
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenMobile : SignupScreenBase
    {
        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // sydenor logo
            SydenorLogoImage.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);

            // email input
            emailInput.Width = Width - 40;
            emailInput.SetErrorLabelTrimWidthLayout(emailInput.Width);
            emailInput.CenterX = CenterX;
            emailInput.Top = SydenorLogoImage.Bottom + 64;
            
            //password input
            passwordInput.Width = Width - 40;
            passwordInput.SetErrorLabelTrimWidthLayout(passwordInput.Width);
            passwordInput.CenterX = CenterX;
            // The gap follows the same rule as on desktop: the visible error label's height, else
            // 16.
            passwordInput.Top = emailInput.Bottom + (emailInput.ErrorLabel.Active ? emailInput.ErrorLabel.Height : 16);

            // confirmed password input
            confirmPasswordInput.Width = Width - 40;
            confirmPasswordInput.SetErrorLabelTrimWidthLayout(confirmPasswordInput.Width);
            confirmPasswordInput.CenterX = CenterX;
            confirmPasswordInput.Top = passwordInput.Bottom + (passwordInput.ErrorLabel.Active ? passwordInput.ErrorLabel.Height : 16);

            // terms of services
            tosLabel.Width = Width - 40;
            tosLabel.CenterX = CenterX;
            tosLabel.Top = confirmPasswordInput.Bottom + (confirmPasswordInput.ErrorLabel.Active ? confirmPasswordInput.ErrorLabel.Height + 16 : 16);

            // sign up button
            SignUpButton.Width = Width - 40;
            SignUpButton.CenterX = CenterX;
            SignUpButton.Top = tosLabel.Bottom + 16;

            // login button
            LoginButton.Width = Width - 40;
            // The login button must be placed before the prompt label, which reads
            // LoginButton.Top.
            LoginButton.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 16);

            // Already Sydenor user? label
            alreadySydenorUserLabel.Width = Width;
            alreadySydenorUserLabel.Bottom = LoginButton.Top - 16;
        }
    }
}
