/*
 * Wraps Firebase Auth for the app's sign-in flows. Init creates a FirebaseApp and an auth instance
 * from the setup, and publishes every status change through an event. If initialization throws
 * InitializationException, Init starts an async dependency check and retry. Each sign-in method
 * first requires status Initialized. It then signs in through Firebase, checks the returned user,
 * stores it in lastLoggedFirebaseUser and returns a freshly fetched ID token wrapped in
 * OAuth2Token. Refresh reuses that stored user, and the StateChanged handler compares against it
 * to raise the sign-out event. HandleAuthException turns failures into BackendException with
 * localized messages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Firebase;
using Firebase.Auth;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Firebase.FirebaseEventArgs;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Credential = Firebase.Auth.Credential;

namespace Sydenor.Backend.Firebase
{
    public class FirebaseAuthAdapter : IAuthAdapter
    {
        /// <summary>
        /// Provider id passed to OAuthProvider.GetCredential for Apple sign-in.
        /// </summary>
        private const string AppleProviderId = "apple.com";
        private FirebaseAuth firebaseAuth;
        /// <summary>
        /// Set only by FirebaseTokenAsync after the user passes its checks, and cleared by SignOut.
        /// Refresh reads it, and AuthStateFirebaseChanged compares the current user against it.
        /// </summary>
        private FirebaseUser lastLoggedFirebaseUser;
        private FirebaseApp firebaseApp;
        /// <summary>
        /// Backing fields for the two public events. The add/remove accessors only forward to these
        /// fields, and the events are raised through SafeInvoke with this class's logger.
        /// </summary>
        private WeakEvent<OnFirebaseSignOutCallback> firebaseSignOutEvent;
        private WeakEvent<OnFirebaseInitStatusChangedCallback> firebaseInitStatusChanged;
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Debug messages need both the logger's debug level and at least one of the two config
        /// flags.
        /// </summary>
        private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && (AppConfig.DebugUserAuth || AppConfig.DebugFirebase);
        
        public delegate void OnFirebaseInitStatusChangedCallback(FirebaseInitStatusChangedArgs e);
        public delegate void OnFirebaseSignOutCallback(FirebaseSignedOutEventArgs e);

        public event OnFirebaseSignOutCallback FirebaseSignOutEvent
        {
            add { firebaseSignOutEvent += value; }
            remove { firebaseSignOutEvent -= value; }
        }
        
        public event OnFirebaseInitStatusChangedCallback FirebaseInitStatusChanged
        {
            add { firebaseInitStatusChanged += value; }
            remove { firebaseInitStatusChanged -= value; }
        }
        public FirebaseAuthInitStatus InitializeStatus { get; private set; }

        /// <summary>
        /// The status stays Uninitialized until Init runs. Until then, CheckInit rejects every
        /// sign-in.
        /// </summary>
        public FirebaseAuthAdapter() => InitializeStatus = FirebaseAuthInitStatus.Uninitialized;

        /// <summary>
        /// The status moves to Initializing and then synchronously to Initialized or InternalError.
        /// On InitializationException, the fallback task is started but not awaited. Init therefore
        /// returns while the status is Fixing, and the final Initialized or MissingDependency
        /// status arrives later through FirebaseInitStatusChanged.
        /// </summary>
        public void Init(FirebaseAuthSetup setup)
        {
            if (IsDebugLoggingEnabled)
                log.Debug($"Try to initialize firebase auth");

            SetNewInitStatus(FirebaseAuthInitStatus.Initializing);

            try {
                InitializeFirebaseInternal(setup);
                SetNewInitStatus(FirebaseAuthInitStatus.Initialized);
            }
            catch (InitializationException ex) {
                log.Warn(ex, "Firebase auth was not successful, try to fix (async)");
                FirebaseFallbackInit(setup);
            }
            catch (Exception ex) {
                SetNewInitStatus(FirebaseAuthInitStatus.InternalError);
                log.Error(ex, "Firebase auth was not successful, cause internal error");
            }
        }

        /// <summary>
        /// Every sign-in method calls this first. It throws for any status other than Initialized,
        /// including Fixing while the fallback is still running, and the exception carries that
        /// status into HandleAuthException.
        /// </summary>
        private void CheckInit()
        {
            if (InitializeStatus != FirebaseAuthInitStatus.Initialized)
                throw new FirebaseInitException(InitializeStatus);
        }

        /// <summary>
        /// Sets the status to Fixing and awaits Firebase's dependency check. It retries
        /// initialization only if the dependencies are Available. Both a failed check and a failed
        /// retry end in MissingDependency.
        /// </summary>
        private async Task FirebaseFallbackInit(FirebaseAuthSetup setup)
        {
            SetNewInitStatus(FirebaseAuthInitStatus.Fixing);

            var status = await FirebaseApp.CheckAndFixDependenciesAsync();
            if (status == DependencyStatus.Available) {
                if (IsDebugLoggingEnabled)
                    log.Debug("Firebase auth checking/fixing was successful, so try to new initialization");

                try {
                    InitializeFirebaseInternal(setup);
                    SetNewInitStatus(FirebaseAuthInitStatus.Initialized);
                    
                    if (IsDebugLoggingEnabled)
                        log.Debug("New initialization was successful");
                }
                catch (Exception ex) {
                    log.Error(ex, "New initialization was not successful");
                    SetNewInitStatus(FirebaseAuthInitStatus.MissingDependency);
                }
            }
            else {
                log.Error("Firebase auth checking/fixing was not successful");
                SetNewInitStatus(FirebaseAuthInitStatus.MissingDependency);
            }
        }

        /// <summary>
        /// The Apple tokens arrive as UTF-8 bytes and are decoded to strings. They are passed in
        /// this order: identity token, raw nonce, authorization code.
        /// </summary>
        public async Task<OAuth2Token> SignInByAppleTokensAsync(byte[] identityToken, byte[] authorizationCode, string rawNonce)
        {
            CheckInit();
            
            var credential = OAuthProvider.GetCredential(AppleProviderId,
                                                         System.Text.Encoding.UTF8.GetString(identityToken),
                                                         rawNonce,
                                                         System.Text.Encoding.UTF8.GetString(authorizationCode));
            try {
                var firebaseUser = await firebaseAuth.SignInWithCredentialAsync(credential);
                return await FirebaseTokenAsync(firebaseUser);
            }
            finally {
                credential?.Dispose();
            }
        }
        
        /// <summary>
        /// FirebaseUserPersistService.GetRestoredUser calls this with the custom token returned by
        /// the backend restore call.
        /// </summary>
        public async Task<OAuth2Token> LoginByCustomTokenAsync(string customToken)
        {
            CheckInit();
            
            var firebaseUser = await firebaseAuth.SignInWithCustomTokenAsync(customToken);
            return await FirebaseTokenAsync(firebaseUser);
        }

        public async Task<OAuth2Token> SignInByFacebookTokenAsync(string accessToken)
        {
            CheckInit();
            
            var credential = FacebookAuthProvider.GetCredential(accessToken);
            try {
                var firebaseUser = await firebaseAuth.SignInWithCredentialAsync(credential);
                return await FirebaseTokenAsync(firebaseUser);
            }
            finally {
                credential?.Dispose();
            }
        }

        public async Task<OAuth2Token> LoginByUserCredentialsAsync(string email, string password)
        {
            CheckInit();
            
            var firebaseUser = await firebaseAuth.SignInWithEmailAndPasswordAsync(email, password);
            return await FirebaseTokenAsync(firebaseUser);
        }

        /// <summary>
        /// The user argument is passed to Firebase as the email address.
        /// </summary>
        public async Task<OAuth2Token> SignUpByUserCredentialsAsync(string user, string password)
        {
            CheckInit();
            
            var firebaseUser = await firebaseAuth.CreateUserWithEmailAndPasswordAsync(user, password);
            return await FirebaseTokenAsync(firebaseUser);
        }

        /// <summary>
        /// Calls Firebase's sign-out only when initialized and a user is signed in. It always
        /// clears lastLoggedFirebaseUser, so a later Refresh returns an empty token.
        /// </summary>
        public void SignOut()
        {
            if (InitializeStatus == FirebaseAuthInitStatus.Initialized) {
                if (firebaseAuth?.CurrentUser != null) {
                    firebaseAuth.SignOut();
                }
            }
            
            lastLoggedFirebaseUser = null;
        }

        /// <summary>
        /// Raises sign-out when no user is signed in, or when the current user differs from a known
        /// previous user. Example: with last user A and current user B, the event fires. With no
        /// last user and current user B, nothing fires.
        /// </summary>
        private void AuthStateFirebaseChanged(object sender, EventArgs eventArgs)
        {
            if ((firebaseAuth.CurrentUser == null) || (firebaseAuth.CurrentUser != lastLoggedFirebaseUser && lastLoggedFirebaseUser != null))
                OnFirebaseSignOut(new FirebaseSignedOutEventArgs());
        }

        private void InitializeFirebaseInternal(FirebaseAuthSetup setup)
        {
            var firebaseAppOptions = new AppOptions{
                ApiKey    = setup.ApiKey,
                AppId     = setup.AppId,
                ProjectId = setup.ProjectId,
            };
            firebaseApp = FirebaseApp.Create(firebaseAppOptions);
            firebaseAuth = FirebaseAuth.GetAuth(firebaseApp);
            
            // Removing before adding keeps the handler subscribed once, even when initialization
            // runs again during the fallback.
            firebaseAuth.StateChanged -= AuthStateFirebaseChanged;
            firebaseAuth.StateChanged += AuthStateFirebaseChanged;
            // Evaluates the current state once straight away. If no user is signed in at startup,
            // this raises the sign-out event immediately.
            AuthStateFirebaseChanged(this, null);
        }
        
        /// <summary>
        /// A null or anonymous user is rejected with InvalidCredential, and a user without an email
        /// with MissingEmail. GetLocalizedErrorMessage later turns both codes into messages. Only a
        /// user who passes these checks is stored and used to fetch the token.
        /// </summary>
        private async Task<OAuth2Token> FirebaseTokenAsync(FirebaseUser user)
        {
            if (user == null || user.IsAnonymous)
                throw new FirebaseException((int) AuthError.InvalidCredential);
            
            if (string.IsNullOrEmpty(user.Email))
                throw new FirebaseException((int) AuthError.MissingEmail);
            
            lastLoggedFirebaseUser = user;
            
            return await Refresh();
        }

        /// <summary>
        /// Returns the mapped exception instead of throwing it, so the caller decides whether to
        /// throw. For an AggregateException, the first FirebaseException among its flattened inner
        /// exceptions is used. If there is none, the aggregate falls through to the default case.
        /// </summary>
        public Exception HandleAuthException(Exception ex, AuthType authType)
        {
            // Firebase can wrap exception into aggregate exception - extract it for logging
            if (ex is AggregateException aggregateEx) {
                if (aggregateEx.Flatten().InnerExceptions.FirstOrDefault(exception => exception is FirebaseException) is FirebaseException firebaseAggregateEx)
                    ex = firebaseAggregateEx;
            }
                
            switch (ex) {
                case FirebaseInitException initEx:
                    log.Warn(initEx, $"{nameof(FirebaseAuthAdapter)} Sign in/up error, Firebase not initialized: {initEx.InitStatus}, {initEx.Message}");
                    return new BackendException(I18n.Other.Get("firebaseInitializationError"), initEx);
                
                case FirebaseException firebaseEx:
                    // Logs the error code both as its AuthError name and as a number.
                    log.Warn(firebaseEx, $"{nameof(FirebaseAuthAdapter)} Sign in/up error: {(AuthError) firebaseEx.ErrorCode} ({firebaseEx.ErrorCode}), {firebaseEx.Message}");
                    return new BackendException(GetLocalizedErrorMessage(firebaseEx.ErrorCode, authType), firebaseEx);
                
                default:
                    log.Warn(ex, $"{nameof(FirebaseAuthAdapter)} Sign in/up error: {ex.Message}");
                    return new BackendException(I18n.Other.Get("firebaseSignInError"), ex);
            }
        }

        /// <summary>
        /// Maps Firebase error codes to localization keys, with authType choosing between variants.
        /// Example: EmailAlreadyInUse with EmailPass gives the email-and-password key with
        /// AppConfig.MyWeb as its argument, while the same code with Facebook gives the
        /// other-provider key.
        /// </summary>
        private static string GetLocalizedErrorMessage(int firebaseErrorCode, AuthType authType)
        {
            // Description of all Firebase codes: https://firebase.google.com/docs/reference/android/com/google/firebase/auth/FirebaseAuthException
            switch ((AuthError) firebaseErrorCode) {
                case AuthError.AccountExistsWithDifferentCredentials:
                case AuthError.EmailAlreadyInUse:
                    return I18n.Other.Get(authType == AuthType.EmailPass ? "signupAlreadySydenorUserByEmailAndPass" : "signupAlreadySydenorUserByOtherProvider", AppConfig.MyWeb);
                
                case AuthError.InvalidCredential: 
                case AuthError.WrongPassword:
                case AuthError.UserNotFound:
                    return I18n.Other.Get("loginInvalidEmailOrPasswordError");

                case AuthError.InvalidEmail:
                    return I18n.Other.Get("signupEmailOnlyFieldError");

                case AuthError.WeakPassword:
                    return I18n.Other.Get("shortPasswordErrorMessage");

                case AuthError.UserDisabled:
                    return I18n.Other.Get("LoginUserDisabledErrorMessage");
                    
                case AuthError.TooManyRequests:
                    return I18n.Other.Get("LoginTooManyAttemptsErrorMessage");

                // This code comes from FirebaseTokenAsync when the provider returned no email. The
                // message names the provider through its caption.
                case AuthError.MissingEmail:
                    return I18n.Other.Get("signupSocialProviderWithoutEmailErrorMessage", GetAuthTypeCaption(authType));

                default:
                    return I18n.Other.Get("firebaseSignInError");
            }
        }

        /// <summary>
        /// UserId and EmailPass share one caption, and any unlisted type falls back to its enum
        /// name.
        /// </summary>
        private static string GetAuthTypeCaption(AuthType authType)
        {
            switch (authType) {
                case AuthType.UserId:
                case AuthType.EmailPass:
                    return I18n.Other.Get("authByEmailAndPassCaption");
                
                case AuthType.AppleId:
                    return I18n.Other.Get("authByAppleIdCaption");
                
                case AuthType.Facebook:
                    return I18n.Other.Get("authByFacebookCaption");
                
                case AuthType.Lorvavo:
                    return I18n.Other.Get("authByLorvavoCaption");
                
                default:
                    return authType.ToString();
            }
        }
        
        private void OnFirebaseSignOut(FirebaseSignedOutEventArgs e) => firebaseSignOutEvent.SafeInvoke(new object[] {e}, log);
        
        /// <summary>
        /// The status is stored before the event is raised, so handlers reading InitializeStatus
        /// see the new value.
        /// </summary>
        private void SetNewInitStatus(FirebaseAuthInitStatus newStatus)
        {
            InitializeStatus = newStatus;
            OnFirebaseInitStatusChanged(new FirebaseInitStatusChangedArgs(newStatus));
        }

        private void OnFirebaseInitStatusChanged(FirebaseInitStatusChangedArgs e) => firebaseInitStatusChanged.SafeInvoke(new object[] {e}, log);

        /// <summary>
        /// With no stored user, it logs a warning and returns an OAuth2Token with no access token
        /// set instead of throwing. Otherwise TokenAsync(true) forces Firebase to fetch a new ID
        /// token.
        /// </summary>
        public async Task<OAuth2Token> Refresh()
        {
            if (lastLoggedFirebaseUser is null) {
                log.Warn("Firebase does not have any logged user, cannot execute user refresh");
                return new OAuth2Token();
            }
            else {
                var token = await lastLoggedFirebaseUser.TokenAsync(true);
                
                if (IsDebugLoggingEnabled)
                    log.Debug("Firebase user was refreshed");
                
                return new OAuth2Token{AccessToken = token};
            }
        }
    }
}
