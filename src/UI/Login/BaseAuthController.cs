/*
 * Turns failed login and sign-up attempts into error flash messages at the bottom of the screen,
 * and opens the public password-reset page. EmailAuthExceptionHandling handles the OAuth2 client
 * and grant errors from email login and passes anything else to OAuthProviderExceptionHandling,
 * which covers network, backend and unclassified failures. The reset-password message is the only
 * one kept in a field, so ForgottenPassword or a subclass can hide it later. Awake must run before
 * ForgottenPassword, because it fetches the URL provider from the IoC container.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils;
using Sydenor.Utils;

namespace Sydenor.UI.Login
{
    public class BaseAuthController : BaseScreenController
    {
        /// <summary>
        /// Passed as the timeout of every message built by ShowErrorFlashMessage. The
        /// reset-password messages are created without this argument.
        /// </summary>
        private const float ErrorMessageTimeoutSeconds = 12;

        private SydenorComUrlProvider urlProvider;

        /// <summary>
        /// Null when no reset-password message is on screen. It is set only by the reset-required
        /// branch of EmailAuthExceptionHandling.
        /// </summary>
        private UIFlashMessage resetPasswordFlashMessage;

        protected override void Awake()
        {
            base.Awake();
            // ForgottenPassword uses this provider, so it depends on Awake having run first.
            urlProvider = IoC.Get<SydenorComUrlProvider>();
        }

        protected void DismissResetPasswordFlashMessage()
        {
            if (resetPasswordFlashMessage == null)
            {
                return;
            }

            resetPasswordFlashMessage.Hide();
            // Clearing the field makes a repeated call return early instead of hiding the same
            // message again.
            resetPasswordFlashMessage = null;
        }

        protected virtual void OAuthProviderExceptionHandling(Exception e, LoginType lt)
        {
            switch (e)
            {
                case ApiNetworkException _:
                    // The null-coalesce keeps a missing translation from reaching the message as
                    // null.
                    ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") ?? "");
                    break;
                case BackendException _:
                    // Only the sign-up type picks the sign-up prefix; every other login type reads
                    // as a login error. For example, a sign-up failing with message "X" shows the
                    // translated sign-up error text followed by ": X".
                    string signupOrLogin = I18n.Other.Get(lt == LoginType.CredentialsSignUp ? "signupError" : "loginError");
                    ShowErrorFlashMessage(signupOrLogin + ": " + e.Message);
                    break;
                default:
                    // Only unclassified exceptions are logged. Their message goes to the log and
                    // is not shown to the user, who sees just the generic text.
                    log.Warn(e, "AuthProvider for {0} finished by error: {1}", lt, e.Message);
                    ShowErrorFlashMessage(I18n.Other.Get(lt == LoginType.CredentialsSignUp ? "signupError" : "loginError"));
                    break;
            }
        }

        public void ForgottenPassword()
        {
            DismissResetPasswordFlashMessage();

            // The action button of the reset-required message calls this method, so tapping it
            // hides that message before the browser opens.
            UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.PasswordReset));
        }

        protected void EmailAuthExceptionHandling(Exception e, LoginType lt)
        {
            switch (e)
            {
                // Case order matters: the guarded reset-required case must stay above the plain
                // OAuth2InvalidGrantException case. Otherwise every invalid grant would show the
                // invalid email or password text.
                case OAuth2InvalidClientException _:
                    ShowErrorFlashMessage(I18n.Other.Get("loginInvalidAppVersion"));
                    break;
                case OAuth2InvalidGrantException igE when igE.PasswordResetRequired:
                    // On tvOS builds, or the editor set up as tvOS, the message is a plain error
                    // with its hide button hidden and no action. Other platforms get a button that
                    // opens the reset page.
                    if (AppConfig.TvOsOrEditorTvOs)
                    {
                        resetPasswordFlashMessage = FlashMessageFactory.CreateError(
                            I18n.Other.Get("passwordResetRequiredAppleTv"),
                            location: FlashMessageLocation.Bottom);
                        resetPasswordFlashMessage.HideButton.Hidden = true;
                        resetPasswordFlashMessage.Show();
                    }
                    else
                    {
                        resetPasswordFlashMessage =
                            FlashMessageFactory.CreateActionMessage(I18n.Other.Get("passwordResetRequired"),
                                I18n.Other.Get("passwordResetButtonText"),
                                ForgottenPassword, location: FlashMessageLocation.Bottom);
                        resetPasswordFlashMessage.Type = FlashMessageType.Error;
                        FlashMessageFactory.SetStyle(resetPasswordFlashMessage);
                        resetPasswordFlashMessage.Show();
                    }

                    break;
                case OAuth2InvalidGrantException _:
                    ShowErrorFlashMessage(I18n.Other.Get("loginInvalidEmailOrPasswordError"));
                    break;
                default:
                    // Exceptions that are not OAuth2-specific get the same handling as the other
                    // auth providers.
                    OAuthProviderExceptionHandling(e, lt);
                    break;
            }
        }

        /// <summary>
        /// Static and protected, so subclasses can show ad-hoc errors with the same location and
        /// timeout.
        /// </summary>
        protected static void ShowErrorFlashMessage(string text)
        {
            FlashMessageFactory.CreateError(text, location: FlashMessageLocation.Bottom, timeout: ErrorMessageTimeoutSeconds).Show();
        }
    }
}
