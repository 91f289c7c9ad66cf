/*
 * Gives the welcome screen the mobile title view and adds no focus navigation.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Login.SignUp
{
    public class WelcomeScreenMobile : WelcomeScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform, null);
        }
    }
}
