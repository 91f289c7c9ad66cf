/*
 * Adapts the desktop login screen for Apple TV. It uses an Apple TV login box, keeps the desktop
 * user list, and moves the logo and user list higher.
 */
using Sydenor.UI.Login;
using Sydenor.UI.Login.User;
using PeldaRia.UI;

namespace Sydenor.UI.Login
{
    public class LoginScreenAppleTv : LoginScreenDesktop
    {
        public override bool NavigateToHome => true;

        protected override void LayoutChildren()
        {
            // The inherited layout runs first so the two Top values below replace its positions.
            base.LayoutChildren();
            SydenorLogoImage.Top = 80;
            UserList.Top = 192;
        }

        protected override UserListViewBase CreateUserList() => Create<UserListViewDesktop>(transform, nameof(UserList));
        protected override LoginBoxViewBase CreateLoginBox() => Create<LoginBoxViewAppleTv>(transform, nameof(LoginBox));
    }
}
