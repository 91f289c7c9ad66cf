/*
 * Gets a Facebook access token through an in-app browser screen. SignInWithFacebookAsync creates
 * an overlay login screen, wires its token and cancel events, pushes it and awaits the base
 * result; whichever event fires goes through the SetResult override, which closes the screen
 * before completing the task.
 */
using Sydenor.UI.LoginFacebookWebBrowser;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Settings;
using PeldaRia.UI;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public class BrowserFacebookAuthProvider : BaseFacebookAuthProvider, IFacebookAuthProvider
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && AppConfig.DebugUserAuth;
        
        /// <summary>
        /// Screen from the latest sign-in call, kept so SetResult can close it.
        /// </summary>
        private FacebookOAuthProviderWebScreen facebookWebBrowserScreen;

        private readonly ScreensController screensController;

        public BrowserFacebookAuthProvider(ScreensController screensController)
        {
            this.screensController = screensController;
        }

        public async Task<FacebookAuthResult> SignInWithFacebookAsync()
        {
            if (IsDebugLoggingEnabled)
            {
                log.Debug("Try to obtain facebook access token by browser");
            }
            
            facebookWebBrowserScreen = UIScreen.CreateScreen<FacebookOAuthProviderWebScreen, FacebookOAuthProviderWebScreen, FacebookOAuthProviderWebScreen, FacebookOAuthProviderWebScreen>();
            facebookWebBrowserScreen.Style = ScreenStyle.Overlay;
            facebookWebBrowserScreen.ScreenController.AccessTokenProvidedEvent += ScreenControllerOnAccessTokenProvidedEvent;
            facebookWebBrowserScreen.UserCanceledEvent += FacebookWebBrowserScreenOnUserCanceledEvent;
            
            screensController.Push(facebookWebBrowserScreen);

            // Completes only when the screen raises its token or cancel event.
            return await Result.Task;
        }

        private void FacebookWebBrowserScreenOnUserCanceledEvent(object sender, EventArgs e)
        {
            // Cancelling yields a failed result with an empty token.
            SetResult(new FacebookAuthResult());
        }

        private void ScreenControllerOnAccessTokenProvidedEvent(object sender, FacebookProviderToken e)
        {
            // A missing token object or one with an error is handled the same as cancellation.
            if (e is null || e.HasError)
            {
                SetResult(new FacebookAuthResult());
                return;
            }
            
            SetResult(new FacebookAuthResult(e.AccessToken));
        }

        protected override void SetResult(FacebookAuthResult authResult)
        {
            if (IsDebugLoggingEnabled)
            {
                log.Debug("Facebook access token was obtained with result: {0}", authResult?.Success);
            }
            
            // The screen is closed before the task completes, and skipped if it was already
            // destroyed.
            if (facebookWebBrowserScreen != null && !facebookWebBrowserScreen.IsDestroyed())
            {
                facebookWebBrowserScreen.Close();
            }
            
            base.SetResult(authResult);
        }
    }
}
