using System.Collections.Generic;
using Sydenor.UI.Common.Navigation;
using UnityEngine.UI;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Desktop login layout with keyboard or controller focus navigation added on top of the plain
    /// desktop layout.
    /// </summary>
    public class LoginScreenDesktop : LoginScreenDesktopNoNavigation
    {
        protected UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            // Added in Initialize so the component exists before Start builds the graph.
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        /// <summary>
        /// The user buttons change with the list, so the graph is rebuilt.
        /// </summary>
        protected override void OnUserReload()
        {
            base.OnUserReload();
            if (navigation != null)
            {
                UpdateNavigation();
            }
        }

        void UpdateNavigation()
        {
            // A disabled navigation component is left untouched, so no graph is built for it.
            if (!navigation.enabled) return;
            navigation.Clear();

            // The user row: every user's select button, left to right.
            var userNodes = new List<Node>();
            foreach (Button button in UserList.Content.GetComponentsInChildren<Button>())
            {
                if (button.name == "selectButton")
                {
                    userNodes.Add(navigation.Add(button));
                }
            }

            var nameNode = navigation.Add(LoginBox.NameInput.InputFieldComponent);
            var passwordNode = navigation.Add(LoginBox.PasswordInput.InputFieldComponent);
            var rememberNode = navigation.Add(LoginBox.RememberCheckbox.ToggleComponent);
            var loginNode = navigation.Add(LoginBox.LoginButton.ButtonComponent);
            var signUpNode = LoginBox.SignUpButton != null ? navigation.Add(LoginBox.SignUpButton.ButtonComponent) : null;
            var forgottenPassword = (LoginBox as LoginBoxViewDesktop)?.ForgottenPassword;
            var forgottenNode = forgottenPassword != null ? navigation.Add(forgottenPassword.ButtonComponent) : null;

            for (int i = 0; i < userNodes.Count; i++)
            {
                userNodes[i].Down(nameNode);
                if (i > 0)
                {
                    userNodes[i].Left(userNodes[i - 1]);
                    userNodes[i - 1].Right(userNodes[i]);
                }
            }

            // The form is one vertical chain: users, e-mail, password, remember me (forgotten
            // password to its right), login, sign-up.
            if (userNodes.Count > 0)
            {
                nameNode.Up(userNodes[0]);
            }
            nameNode.Down(passwordNode);
            passwordNode.Up(nameNode).Down(rememberNode);
            rememberNode.Up(passwordNode).Down(loginNode);
            if (forgottenNode != null)
            {
                rememberNode.Right(forgottenNode);
                forgottenNode.Left(rememberNode).Up(passwordNode).Down(loginNode);
            }
            loginNode.Up(rememberNode);
            if (signUpNode != null)
            {
                loginNode.Down(signUpNode);
                signUpNode.Up(loginNode);
            }

            // Focus starts on the first remembered user, or on the e-mail field when there is none.
            navigation.Default = userNodes.Count > 0 ? userNodes[0] : nameNode;
            navigation.UpdateTopology();
        }
    }
}
