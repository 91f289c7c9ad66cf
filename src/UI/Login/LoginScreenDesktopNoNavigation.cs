using Sydenor.UI.Login.User;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Desktop login layout without focus navigation: the base layout with the desktop login box
    /// and user list.
    /// </summary>
    public class LoginScreenDesktopNoNavigation : LoginScreenBase
    {
        protected override UserListViewBase CreateUserList() => Create<UserListViewDesktop>(transform, nameof(UserList));
        protected override LoginBoxViewBase CreateLoginBox() => Create<LoginBoxViewDesktop>(transform, nameof(LoginBox));
    }
}
