/*
 * Tags crash reports with the spectator menu's screen name on Awake. ShowSettings builds a
 * settings screen, hides its language option and pushes it onto the screen stack.
 */
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;

namespace Sydenor.UI.Spectator
{
    public class SpectatorMenuScreenController : MenuScreenControllerBase
    {
        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("spectotor_menu");
        }

        public void ShowSettings()
        {
            var screen = SettingsScreenBase.CreateScreen();
            screen.HideLanguage();
            ScreensController.Push(screen);
        }
    }
}
