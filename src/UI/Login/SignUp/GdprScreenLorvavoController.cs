/*
 * Drives the consent screen from the TG login state. On Start, if TgManager says the app cannot
 * start, it shows the first matching invalid dialog. Otherwise it signs in directly when a stored
 * user with a positive id exists or the user is a B2B guest. In all other cases it asks the
 * backend whether the TG email already has an account. That answer either wires the screen's login
 * button to sign-in or shows the new-account panel. LoginAndNavigateAsync gets an OAuth2 token,
 * signs in, closes the screen and navigates to the startup screen. Failures become flash messages.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.Backend.LorvaVo;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using System.Linq;
using PeldaRia.UI;

namespace Sydenor.UI.Login.SignUp
{
    public class GdprScreenLorvavoController : BaseScreenController
    {
        /// <summary>
        /// These services are resolved from the IoC container in Awake, before Start or any button
        /// handler uses them.
        /// </summary>
        private ILoginManager loginManager;
        private GdprScreenLorvavo screen;
        private UserDao userDao;
        private TgManager tgManager;

        protected override void Awake()
        {
            base.Awake();

            loginManager = IoC.Get<ILoginManager>();
            userDao = IoC.Get<UserDao>();
            tgManager = IoC.Get<TgManager>();
        }

        protected override void Start()
        {
            base.Start();

            // The screen reference is only set here, so button handlers depend on Start having
            // run.
            screen = this.GetScreen<GdprScreenLorvavo>();
            if (TgManager.CanStartApp())
            {
                CheckAndProcessLogin();
            }
            else
            {
                ShowInvalidDialog();
            }
        }

        /// <summary>
        /// The waiting indicator covers the whole attempt. The finally block hides it on success or
        /// failure unless the component was destroyed meanwhile.
        /// </summary>
        public async Task LoginAndNavigateAsync()
        {
            screen.ShowWaitingScreen();
            try
            {
                OAuth2Token response;
                // Only the first stored user is considered. With none stored, a fresh OAuth
                // request is made instead of one for the saved user.
                UserData dbUser = userDao.GetAll().FirstOrDefault();
                if (dbUser == null)
                {
                    response = await tgManager.RequestOAuth();
                }
                else
                {
                    response = await tgManager.RequestSavedUserOAuth(dbUser);
                }

                // The component can be destroyed while awaiting, so after each await it returns
                // before touching the screen.
                if (IsDestroyed)
                {
                    return;
                }

                if (response == null)
                {
                    // A null token becomes a BackendException, so the catch shows "loginError:
                    // Request TG token failed, null response".
                    throw new BackendException("Request TG token failed, null response");
                }

                var loggedUserInfo = await loginManager.SignInWithTg(response);

                if (IsDestroyed)
                {
                    return;
                }

                screen.Close();

                GetComponentInParent<UIController>().NavigateToStartupScreen(loggedUserInfo);
            }
            catch (Exception e)
            {
                LorvavoLoginExceptionHandling(e);
            }
            finally
            {
                if (!IsDestroyed)
                {
                    screen.HideWaitingScreen();
                }
            }
        }

        public void NavigateToLoginScreen()
        {
            var screen = UIRect.Create<LoginScreenLorvavo>();
            GetComponentInParent<PeldaRia.UI.Controller.ScreensController>().Push(screen);
        }

        private void ShowInvalidDialog()
        {
            // Conditions are tested in order and the first match wins. If none match, no dialog is
            // shown.
            if(TgManager.IsB2BGuest() && !TgManager.TgSubscriptionStatus.SubscriptionActive)
            {
                screen.DisplayInvalidGuestSubscriptionDialog();
            }
            else if(!TgManager.IsUserValid())
            {
                screen.DisplayInvalidUserDialog();
            }
            else if(!TgManager.IsLoginValid())
            {
                screen.DisplayInvalidLoginDialog(TgManager.TgSubscriptionStatus.TgLoginStatus);
            }
        }

        private void CheckAndProcessLogin()
        {
            // Id is read from the first stored user. With no users, FirstOrDefault yields 0, which
            // fails the > 0 test, while a stored id of 42 goes straight to login. The call is not
            // awaited, and its own catch handles errors.
            if (userDao.GetAll().Select(data => data.Id).FirstOrDefault() > 0 || TgManager.IsB2BGuest())
            {
                LoginAndNavigateAsync();
            }
            else
            {
                CheckUserEmailAsync();
            }
        }

        private async Task CheckUserEmailAsync()
        {
            screen.ShowWaitingScreen();
            bool result;
            try
            {
                result = await loginManager.CheckUserEmailAsync(TgManager.UserEmail());
                if (IsDestroyed)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to reach API to CheckUserEmailAsync");
                if (IsDestroyed)
                {
                    return;
                }
                FlashMessageFactory.CreateError(
                    I18n.General.Get("internetConnectionError"),
                    FlashMessageLocation.Bottom,
                    6f).Show();
                result = false; // Display TG screen
            }
            // Reached on both the success and the failure path, but skipped when the component was
            // destroyed.
            screen.HideWaitingScreen();

            if(result)
            {
                // A true result means the email already has an account. The login button then
                // signs in, and the new-account panel stays hidden.
                screen.LoginButton.OnClick.AddListener(() => LoginAndNavigateAsync());
            }
            else
            {
                screen.ShowNewAccountView(TgManager.UserName(), TgManager.UserEmail());
            }
        }

        private static void LorvavoLoginExceptionHandling(Exception e)
        {
            // Cases run top to bottom, so the specific API and OAuth2 exceptions are matched
            // before the broader BackendException case. Types not listed show no message.
            switch (e)
            {
                case OAuth2InvalidClientException _:
                case OAuth2InvalidGrantException _:
                    ShowErrorFlashMessage(I18n.Other.Get("loginInvalidAppVersion"));
                    break;

                case ApiWrongResponseException _:
                    ShowErrorFlashMessage(I18n.General.Get("lorvavoAuthRequestFailedMessage"));
                    break;

                case ApiNetworkException apiNetworkException:
                    ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") + " (" + apiNetworkException.Message + ")");
                    break;

                case BackendException loginException:
                    ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + loginException.Message);
                    break;
            }
        }

        private static void ShowErrorFlashMessage(string text)
        {
            // Same bottom placement and 6-second duration as the connection error shown in
            // CheckUserEmailAsync.
            FlashMessageFactory.CreateError(
                    text,
                    FlashMessageLocation.Bottom,
                    6f).Show();
        }
    }
}
