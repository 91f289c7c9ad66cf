using Sydenor.UI.Login.User;
using UnityEngine;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Portrait phone layout: the mobile login box spanning the screen width less 20 units per
    /// side.
    /// </summary>
    public class LoginScreenMobile : LoginScreenBase
    {
        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        protected override UserListViewBase CreateUserList() => Create<UserListViewDesktop>(transform, nameof(UserList));
        protected override LoginBoxViewBase CreateLoginBox() => Create<LoginBoxViewMobile>(transform, nameof(LoginBox));

        protected override void LayoutChildren()
        {
            LoginBox.Width = Width - 40;
            base.LayoutChildren();
        }
    }
}
