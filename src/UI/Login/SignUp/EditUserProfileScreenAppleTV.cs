/*
 * Apple TV profile screen that adds nothing to the desktop variant it inherits.
 */
namespace Sydenor.UI.Login.SignUp {

    public class EditUserProfileScreenAppleTV : EditUserProfileScreenDesktop {

    }
}
