/*
 * Runs the login flows behind the login screen: saved user ID, email and password, Facebook, and
 * Apple. It also handles language switching and opening sign-up. Each flow first dismisses the
 * reset-password flash message and sends a LoginAnalytics event with the outcome. On success it
 * hands the LoggedUserInfo to FinishLogin, which asks the parent UIController to open the startup
 * screen. Services come from IoC in Awake, while the screen reference and input validator are
 * created in Start. The Apple provider field is set while an Apple sign-in is in progress, and
 * Update pumps its native callbacks during that time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AiUnity.Common.Log;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.AuthProvider;
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.Login.AuthProvider.Facebook;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Login;
using Sydenor.UI.Login.SignUp;
using PeldaRia.UI;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Also handles MonitoringLoginMessage through Caliburn.Micro's IHandle, turning it into an
    /// email login.
    /// </summary>
    public class LoginScreenController : BaseAuthController, IHandle<MonitoringLoginMessage>
    {

        protected IAnalyticEventManager analyticEventManager;
        private ILoginManager           loginManager;
        private AppSettingsManager      appSettingsManager;
        private I18n                    i18n;
        /// <summary>
        /// Language codes looked up by the dropdown index in LanguageChanged.
        /// </summary>
        private string[]                supportedLangs;

        private LoginScreenBase screen;

        /// <summary>
        /// Holds the provider only for the duration of a sign-in. SignInWithApple or
        /// OAuthProviderExceptionHandling resets it to null.
        /// </summary>
        private IAppleAuthProvider    appleAuthProvider;
        private IFacebookAuthProvider facebookAuthProvider;

        /// <summary>
        /// Assigned by LoginScreenBase.Initialize and invoked with ?., so either may be unset.
        /// </summary>
        public Action       LoginWithEmailStarted;
        public Action       LoginWithEmailFailed;
        /// <summary>
        /// Created in Start. LoginWithEmail validates with it, and the screen reads it in its
        /// validation callbacks.
        /// </summary>
        public LoginInputValidator LoginInputValidator;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("login");

            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            loginManager = IoC.Get<ILoginManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();

            i18n = I18n.Instance;
            supportedLangs = i18n.SupportedLangs;
        }

        protected override void Start()
        {
            base.Start();

            screen = GetScreen<LoginScreenBase>();
            LoginInputValidator = new LoginInputValidator();
        }

        /// <summary>
        /// Runs every frame. It does something only while the current Apple provider is a
        /// NativeAppleAuthProvider, polling that provider's pending callbacks from the frame loop.
        /// </summary>
        void Update()
        {
            (appleAuthProvider as NativeAppleAuthProvider)?.UpdateCallbacks();
        }

        /// <summary>
        /// Logs in with the message's credentials and rememberMe set to false.
        /// </summary>
        public async void Handle(MonitoringLoginMessage message)
        {
            await LoginWithEmail(message.username, message.userPassword, false);
        }

        public void ShowSignUp()
        {
            DismissResetPasswordFlashMessage();

            // On Android, SignupScreenDesktopNoNavigation replaces SignupScreenDesktop as the
            // second type argument. The other arguments are identical.
            var screen = BuildConfig.IsAndroid
                ? UIScreen.CreateScreen<SignupScreenBase, SignupScreenDesktopNoNavigation,
                    SignupScreenMobile, SignupScreenAppleTV>()
                : UIScreen.CreateScreen<SignupScreenBase, SignupScreenDesktop,
                    SignupScreenMobile, SignupScreenAppleTV>();
            // The controller is initialized before the screen is pushed.
            screen.Controller.Initialize(true);
            ScreensController.Push(screen);
        }

        public async Task LoginWithId(int userId)
        {
            DismissResetPasswordFlashMessage();

            // A null result is treated as failure.
            var userInfo = await loginManager.LoginUserById(userId);

            if (userInfo != null)
            {
                // Yields for at least 1 ms before sending analytics and navigating.
                await Task.Delay(1);
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.CredentialsLogin, true, LoginAnalytics.LoginResult.IdSuccess).Send();
                FinishLogin(userInfo);
            }
            else
            {
                // The list is reloaded so it reflects the current saved users. The message is
                // built as the "loginError" text, then ": ", then the detail text.
                screen.ReloadUserList();
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.CredentialsLogin, false, LoginAnalytics.LoginResult.IdFailed).Send();
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " +
                                      I18n.Other.Get("loginCanNotLogUserErrorMessage"));
            }
        }

        public async Task LoginWithEmail(string userEmail, string password, bool rememberMe)
        {
            DismissResetPasswordFlashMessage();

            // Fires before validation, so the screen refreshes its validation display even if the
            // input is then rejected.
            LoginWithEmailStarted?.Invoke();

            // The keys "username" and "password" are the field names passed to ValidateAll.
            var inputValues = new Dictionary<string, string>
            {
               {"username",userEmail}, 
               {"password",password}
            };

            try
            {
                // Rejected input returns without contacting loginManager and without sending any
                // analytics event.
                if (!LoginInputValidator.ValidateAll(inputValues)) 
                {
                    LoginWithEmailFailed?.Invoke();
                    return;
                }
                // A failed login reaches the catch block as an exception. The success path passes
                // the result on without a null check.
                var userInfo = await loginManager.LoginByPassword(userEmail, password, rememberMe);
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.CredentialsLogin, true, LoginAnalytics.LoginResult.CredentialsSuccess).Send();
                FinishLogin(userInfo);
            }
            catch (Exception e)
            {
                // Any exception is first handled, then recorded as CredentialsInvalid. Only then
                // is the failed hook invoked, so the login box shows the updated validator state.
                EmailAuthExceptionHandling(e, LoginType.CredentialsLogin);
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.CredentialsLogin, false, LoginAnalytics.LoginResult.CredentialsInvalid).Send();
                LoginWithEmailFailed?.Invoke();
            }
        }

        public async Task SingInWithFacebook(bool rememberMe)
        {
            DismissResetPasswordFlashMessage();

            try
            {
                // A provider is fetched fresh on each attempt, using this controller's
                // ScreensController.
                facebookAuthProvider = AuthProviderFactory.GetFacebookAuthProvider(ScreensController);
                var facebookAuthResut = await facebookAuthProvider.SignInWithFacebookAsync();

                // A null or unsuccessful result is logged and recorded as FacebookFailed, and no
                // flash message is shown.
                if (facebookAuthResut == null || !facebookAuthResut.Success)
                {
                    log.Info("Facebook login failed");
                    new LoginAnalytics(analyticEventManager)
                        .SetType(LoginType.Facebook, false, LoginAnalytics.LoginResult.FacebookFailed).Send();
                    return;
                }

                var loggedUserInfo =
                    await loginManager.SignInWithFacebook(facebookAuthResut.AccessToken, rememberMe);
                // Cleared only after the backend sign-in returns.
                facebookAuthProvider = null;
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.Facebook, true, LoginAnalytics.LoginResult.FacebookSuccess).Send();
                FinishLogin(loggedUserInfo);
            }
            catch (Exception e)
            {
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.Facebook, false, LoginAnalytics.LoginResult.FacebookFailed).Send();
                OAuthProviderExceptionHandling(e, LoginType.Facebook);
            }
        }

        public async Task SignInWithApple(bool rememberMe)
        {
            DismissResetPasswordFlashMessage();

            try
            {
                appleAuthProvider = AuthProviderFactory.GetAppleAuthProvider();
                var appleAuthResult = await appleAuthProvider.SignInWithAppleAsync();
                
                // Success calls the backend. Unsupported shows an error message, and Cancelled
                // only records analytics. Any other status shows the generic Apple failure
                // message.
                if (appleAuthResult.Status == SignInWithAppleStatus.Success)
                {
                    var loggedUserInfo = await loginManager.SignInWithApple(appleAuthResult, rememberMe);
                    new LoginAnalytics(analyticEventManager)
                        .SetType(LoginType.Apple, true, LoginAnalytics.LoginResult.AppleSuccess).Send();
                    FinishLogin(loggedUserInfo);
                }
                else if (appleAuthResult.Status == SignInWithAppleStatus.Unsupported)
                {
                    // When the platform reports Apple login as supported but the result says
                    // Unsupported, the message asks for a system update. Otherwise it says the
                    // platform does not support Apple sign-in.
                    var errorMessageCode = AuthProviderFactory.IsAppleLoginSupported
                        ? "loginWithAppleSystemUpdateNeededErrorMessage"
                        : "signInWithAppleNotSupportedOnPlatformErrorMessage";
                    new LoginAnalytics(analyticEventManager)
                        .SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginUnsupported).Send();
                    ShowErrorFlashMessage(I18n.Other.Get(errorMessageCode));
                }
                else if (appleAuthResult.Status == SignInWithAppleStatus.Cancelled)
                {
                    new LoginAnalytics(analyticEventManager)
                        .SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginCancelled).Send();
                }
                else
                {
                    new LoginAnalytics(analyticEventManager)
                        .SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginUnknownFail).Send();
                    ShowErrorFlashMessage(I18n.Other.Get("signInWithAppleFailedErrorMessage"));
                }
                
                // Cleared after every status that did not throw, which stops Update from polling
                // the native provider.
                appleAuthProvider = null;
            }
            catch (Exception e)
            {
                // Exceptions, including those from loginManager.SignInWithApple, are recorded as
                // AppleLoginUnknownFail.
                new LoginAnalytics(analyticEventManager)
                    .SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginUnknownFail).Send();
                OAuthProviderExceptionHandling(e, LoginType.Apple);
            }
        }

        public void LanguageChanged(int index)
        {
            DismissResetPasswordFlashMessage();

            // index has to be within supportedLangs, or the array access throws.
            var lang = supportedLangs[index];

            i18n.SetLang(lang);
            // The chosen language is saved to app settings after I18n has been switched.
            appSettingsManager.Save(s => s.Lang = lang);

            // Opens the startup screen with null user info, whereas FinishLogin passes the
            // logged-in user.
            ReloadLogin();
        }

        private void FinishLogin(Backend.Login.LoggedUserInfo info)
        {      
            // Unity's GetComponentInParent searches this object and its ancestors. The result is
            // used without a null check.
            var uiController = GetComponentInParent<UIController>();
            uiController.NavigateToStartupScreen(info); 
        }

        protected override void OAuthProviderExceptionHandling(Exception e, LoginType lt)
        {
            // Both providers are dropped before the base handling, so Update stops polling a
            // provider whose sign-in threw.
            appleAuthProvider = null;
            facebookAuthProvider = null;

            base.OAuthProviderExceptionHandling(e, lt);
        }

        private void ReloadLogin()
        {
            var uiController = GetComponentInParent<UIController>();
            uiController.NavigateToStartupScreen(null);
        }
    }
}
