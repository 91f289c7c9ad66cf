/*
 * Drives the sign-up form: it checks the email, password and confirmation entered on the screen,
 * then creates the account through the login manager and moves on to the next screen. Awake
 * resolves the login and analytics services from the IoC container, and Start finds the screen and
 * builds the validator. Initialize stores the remember-me choice that is later passed to the
 * sign-up call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Firebase.Auth;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Login;


namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenController : BaseAuthController
    {
        bool rememberMe;

        protected IAnalyticEventManager analyticEventManager;
        ILoginManager loginManager;

        SignupScreenBase screen;
        SignupInputValidator signupInputValidator;

        protected override void Awake()
        {
            base.Awake();

            // inject dependencies
            loginManager = IoC.Get<ILoginManager>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetScreen<SignupScreenBase>();
            // The validator receives the screen's password getter as a delegate, so it can read
            // the current password whenever it calls it.
            signupInputValidator = new SignupInputValidator(screen.GetPassword);
        }

        public void Initialize(bool rememberMe)
        {
            this.rememberMe = rememberMe;
        }

        public bool ValidateInputData()
        {
            // get all data
            var email = screen.GetEmail();
            var password = screen.GetPassword();
            var confirmedPassword = screen.GetConfirmedPassword();

            // The keys are "email", "password" and "confirmPassword"; nameof yields the local
            // variable names.
            var inputDictionary = new Dictionary<string, string>
            {
                {nameof(email), email},
                {nameof(password), password},
                {"confirmPassword", confirmedPassword},
            };

            // validate
            var valid = signupInputValidator.ValidateAll(inputDictionary);

            // send validation message to UI
            screen.OnValidation(signupInputValidator);

            return valid;
        }

        public async Task SignUpAndNavigateToNextScreen()
        {
            DismissResetPasswordFlashMessage();

            try
            {
                var email = screen.GetEmail();
                var password = screen.GetPassword();

                var user = await loginManager.SignUpAsync(email, password, rememberMe);

                // If the component was destroyed during the await, the method stops before sending
                // analytics or navigating.
                if (IsDestroyed) return;

                new SignupAnalytics(analyticEventManager)
                    .SetType(result: SignupAnalytics.SignupResult.Success)
                    .Send();
                
                GetComponentInParent<UIController>().NavigateToStartupScreen(user);
            }
            catch (Exception exception)
            {
                // Any exception from the try block, including one from the success analytics or
                // the navigation, is sent as a failed sign-up and passed to the shared email auth
                // handling.
                new SignupAnalytics(analyticEventManager)
                    .SetType(exception: exception)
                    .Send();
                
                EmailAuthExceptionHandling(exception, LoginType.CredentialsSignUp);
            }
        }
    }
}
