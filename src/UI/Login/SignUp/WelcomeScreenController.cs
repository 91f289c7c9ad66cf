/*
 * Handles the welcome screen's two exits: continuing to the profile editor or logging out.
 */
using System;
using NLog;
using Sydenor.UI.Common.Screens;
using Logger = NLog.Logger;

namespace Sydenor.UI.Login.SignUp
{
    public class WelcomeScreenController : BaseScreenController
    {
        WelcomeScreenBase screen;

        protected override void Awake()
        {
            base.Awake();
            screen = GetScreen<WelcomeScreenBase>();
        }

        public void ShowProfileScreen()
        {
            // The welcome screen is closed before the profile screen is built, so it stays closed
            // even when building fails and the user is logged out.
            screen.Close();
            
            try
            {
                EditUserProfileScreenBase editUserProfileScreen;
                // Android gets the desktop profile screen without navigation and other platforms
                // get the one with navigation; the mobile and Apple TV variants are the same in
                // both cases.
                if (BuildConfig.IsAndroid)
                {
                    editUserProfileScreen = PeldaRia.UI.UIScreen.CreateScreen<EditUserProfileScreenBase, EditUserProfileScreenDesktopNoNavigation, EditUserProfileScreenMobile, EditUserProfileScreenAppleTV>();
                }
                else
                {
                    editUserProfileScreen = PeldaRia.UI.UIScreen.CreateScreen<EditUserProfileScreenBase, EditUserProfileScreenDesktop, EditUserProfileScreenMobile, EditUserProfileScreenAppleTV>();
                }
                ScreensController.Push(editUserProfileScreen);
            }
            catch (Exception e)
            {
                log.Warn(e, "No logged user available on Welcome screen");
                GetComponentInParent<UIController>().Logout();
            }
        }

        public void ShowLogin()
        {
            GetComponentInParent<UIController>().Logout();
        }
    }
}
