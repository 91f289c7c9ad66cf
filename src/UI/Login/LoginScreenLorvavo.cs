using Sydenor.UI.Login.User;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Partner (Lorvavo) login layout: the desktop user list with the partner's login box, which
    /// has no remember or sign-up controls.
    /// </summary>
    public class LoginScreenLorvavo : LoginScreenBase
    {
        protected override UserListViewBase CreateUserList() => Create<UserListViewDesktop>(transform, nameof(UserList));
        protected override LoginBoxViewBase CreateLoginBox() => Create<LoginBoxViewLorvavo>(transform, nameof(LoginBox));
    }
}
