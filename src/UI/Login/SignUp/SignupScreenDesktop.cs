/*
 * Adds directional focus navigation to the desktop sign-up screen. Initialize attaches a
 * navigation component, and Start, once the form's fields and buttons exist, links them into one
 * vertical chain.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenDesktop : SignupScreenDesktopNoNavigation
    {
        protected UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        void UpdateNavigation()
        {
            if (!navigation.enabled) return;
            // The graph is cleared first so each call builds it from an empty state.
            navigation.Clear();

            var emailNode = navigation.Add(emailInput.InputFieldComponent);
            var passwordNode = navigation.Add(passwordInput.InputFieldComponent);
            var passwordConfirmNode = navigation.Add(confirmPasswordInput.InputFieldComponent);
            var buttonNode = navigation.Add(SignUpButton.ButtonComponent);
            var loginButtonNode = navigation.Add(LoginButton.ButtonComponent);

            // The chain order is email, password, confirmation, sign-up button, login button; the
            // ends do not wrap around, and focus starts on email.
            emailNode.Down(passwordNode);
            passwordNode.Up(emailNode).Down(passwordConfirmNode);
            passwordConfirmNode.Up(passwordNode).Down(buttonNode);
            buttonNode.Down(loginButtonNode).Up(passwordConfirmNode);
            loginButtonNode.Up(buttonNode);

            navigation.Default = emailNode;
            navigation.UpdateTopology();
        }
    }
}
