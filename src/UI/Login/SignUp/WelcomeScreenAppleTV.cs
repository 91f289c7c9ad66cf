/*
 * Uses the desktop welcome screen unchanged, navigation setup included.
 */
namespace Sydenor.UI.Login.SignUp
{
    public class WelcomeScreenAppleTV : WelcomeScreenDesktop
    {
    }
}
