/*
 * Drives every sign-in, session restore and logout for the app's user. Each public sign-in
 * supplies a token source to DoSignIn, directly or through DoApiSignIn, which fetches the user
 * from the API with retries; DoSignIn blocks overlapping logins, binds the token to the OAuth and
 * cancellation services, saves and configures the user, and stores an encrypted persist token as
 * remember-me data when asked. Failures sign out of both the Firebase auth adapter and the API
 * before rethrowing. Message handlers keep the stored token and account flag current, and
 * OAuthTokenOnTimeContainer forwards token calls with a fixed cancellation token.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using PeldaRia.Configurations;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login.AuthProvider;
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Firebase;
using PeldaRia.Utils.Security;

namespace Sydenor.Backend.Login
{
	[UsedImplicitly]
	public class LoginManager : EventAggregatorSubscriber, ILoginManager, IHandle<ApiRefreshTokenChangedMessage>, IHandle<UserRefreshedMessage>
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();

		private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && AppConfig.DebugUserAuth;

		/// <summary>
		/// Sign-up and social sign-in poll the user up to 10 times at this constant interval, with
		/// NotFound treated as retryable; a password login tries once.
		/// </summary>
		private const int LoadingUserDataAttemptNumberSignUp = 10;
		private const int LoadingUserDataAttemptInterval = 1;

		private const int LoadingUserDataAttemptNumberLogIn = 1;
		/// <summary>
		/// Stored as LoggedUser when no user should be restored; LoginLastLoggedUser skips any id
		/// of zero or less.
		/// </summary>
		private const int NoRememberedLoggedUserId = 0;

		private readonly ApiManager apiManager;
		private readonly AppSettingsManager settingsManager;
		private readonly UserContainer userContainer;
		private readonly ILoggingManager loggingManager;
		private readonly IUserPersistService userPersistService;
		private readonly UserDao userDao;
		private readonly IOAuthTokenService oAuthTokenService;
		private readonly HttpRequestManager requestManager;
		private readonly FeatureManager featureManager;
		private readonly ICancellationManager cancellationManager;
		/// <summary>
		/// Set by CheckAndSetLoginInProgress and cleared on both success and failure of DoSignIn.
		/// </summary>
		private bool loginInProgress;
    
		private readonly IAuthAdapter authAdapter;
    
		public LoginManager(ApiManager apiManager,
			AppSettingsManager settingsManager,
			UserContainer userContainer,
			ILoggingManager loggingManager,
			IOAuthTokenService oAuthTokenService,
			HttpRequestManager requestManager,
			ICancellationManager cancellationManager,
			IEventAggregator messenger,
			FeatureManager featureManager)
			: base(messenger, true)
		{
			this.apiManager = apiManager;
			this.settingsManager = settingsManager;
			this.userContainer = userContainer;
			this.loggingManager = loggingManager;
			this.oAuthTokenService = oAuthTokenService;
			this.requestManager = requestManager;
			this.cancellationManager = cancellationManager;
			this.featureManager = featureManager;

			userDao = IoC.Get<UserDao>();
			
			// Set AuthAdapter
			var firebaseAuthAdapter = new FirebaseAuthAdapter();
			var firebaseAuthSetup = new FirebaseAuthSetup
			{
				ApiKey = AppConfig.FirebaseApiKey,
				AppId = AppConfig.FirebaseAppId,
				ProjectId = AppConfig.FirebaseProjectId
			};
			// The Firebase adapter is initialized from AppConfig before the persist service wraps
			// it, and the API manager then uses that service as its OAuth client.
			firebaseAuthAdapter.Init(firebaseAuthSetup);
			authAdapter = firebaseAuthAdapter;
			
			// Set User persistence service
			userPersistService = new FirebaseUserPersistService(firebaseAuthAdapter);
			apiManager.SetOAuthClient(userPersistService);
		}

		/// <summary>
		/// Zero, as set on logout, means nobody is logged in.
		/// </summary>
		public bool IsLogged => LoggedUserId > 0;

		public int LoggedUserId { get; private set; }

		public bool LoggedUserAccountSet { get; private set; }

		/// <summary>
		/// Restores the user id saved in app settings; returns null when none was saved.
		/// </summary>
		public async Task<LoggedUserInfo> LoginLastLoggedUser()
		{
			var userId = settingsManager.Load().LoggedUser;
			if (userId <= 0)
			{
				return null;
			}

			return await LoginUserById(userId);
		}

		/// <summary>
		/// Signs in from the stored remember-me token and local user data, marked not fresh; any
		/// failure clears that user's remember-me data and returns null instead of throwing.
		/// </summary>
		public async Task<LoggedUserInfo> LoginUserById(int userId)
		{
			try
			{
				return await DoSignIn(
					AuthType.UserId,
					async () => await GetRememberedToken(userId),
					() => Task.FromResult(
						new LoginUserData
						{
							UserData = userDao.Load(userId),
							FreshData = false
						}),
					/*rememberMe = */true);
			}
			catch (Exception)
			{
				RemoveRememberMe(userId);
				return null;
			}
		}

		public async Task<LoggedUserInfo> LoginByPassword(
			string email,
			string password,
			bool rememberMe)
		{
			return await DoApiSignIn(
				AuthType.EmailPass,
				async () => await authAdapter.LoginByUserCredentialsAsync(email, password),
				LoadingUserDataAttemptNumberLogIn,
				rememberMe);
		}

		/// <summary>
		/// Uses the 10-attempt wait, so a just-created account that still answers NotFound is
		/// retried.
		/// </summary>
		public async Task<LoggedUserInfo> SignUpAsync(
			string email,
			string password,
			bool rememberMe)
		{
			return await DoApiSignIn(
				AuthType.EmailPass,
				async () => await authAdapter.SignUpByUserCredentialsAsync(email, password),
				LoadingUserDataAttemptNumberSignUp,
				rememberMe);
		}

		public async Task<LoggedUserInfo> SignInWithApple(AppleAuthResult appleAuthResult,
			bool rememberMe)
		{
			return await DoApiSignIn(
				AuthType.AppleId,
				async () => await authAdapter.SignInByAppleTokensAsync(
					appleAuthResult.IdentityToken,
					appleAuthResult.AuthorizationCode,
					appleAuthResult.RawNonce),
				LoadingUserDataAttemptNumberSignUp,
				rememberMe);;
		}

		public async Task<LoggedUserInfo> SignInWithFacebook(
			string accessToken,
			bool rememberMe)
		{
			return await DoApiSignIn(
				AuthType.Facebook,
				async () => await authAdapter.SignInByFacebookTokenAsync(accessToken),
				LoadingUserDataAttemptNumberSignUp,
				rememberMe);
		}

		/// <summary>
		/// The token arrives ready-made, and remember-me is always on.
		/// </summary>
		public async Task<LoggedUserInfo> SignInWithTg(
			OAuth2Token accessToken)
		{
			return await DoApiSignIn(
				AuthType.Lorvavo,
				() => Task.FromResult(accessToken),
				LoadingUserDataAttemptNumberSignUp,
				/*rememberMe = */true);
		}

		/// <summary>
		/// Tears down in order: user id, user container, pending user operations, API and token
		/// service sessions, saved startup user, logging context, then the Firebase session;
		/// per-user remember-me data is kept, so GetRememberedUsers still lists the user.
		/// </summary>
		public void Logout()
		{
			if (IsDebugLoggingEnabled)
			{
				log.Debug($"Try to user {LoggedUserId} logout");
			}

			LoggedUserId = 0;

			userContainer.LogoutAll();
			userContainer.RemoveAll();
			
			cancellationManager.CancelAllUserOperation();
			apiManager.Logout();
			
			oAuthTokenService.Logout();
			
			SaveLoggedUser(NoRememberedLoggedUserId);

			loggingManager.SetUser(null, null, null);
			
			authAdapter.SignOut();
			
			log.Info("User logged out");
		}

		/// <summary>
		/// Lists locally stored users whose settings hold a non-empty remember-me value.
		/// </summary>
		public IReadOnlyList<UserData> GetRememberedUsers()
		{
			List<UserData> users = userDao.GetAll();
			users.RemoveAll(u => string.IsNullOrEmpty(GetRememberMe(u.Id)));
			return users.AsReadOnly();
		}

		/// <summary>
		/// Passes a null token to PersistRememberUser; nothing is written if the user has no
		/// settings.
		/// </summary>
		public void RemoveRememberMe(int id)
		{
			PersistRememberUser(id, null);
		}

		public async Task<bool> CheckUserEmailAsync(string email)
		{
			// Up to 3 attempts with no delay between them, sent on the service request queue.
			CheckUserEmailApiGatewayOperation request = 
				new CheckUserEmailApiGatewayOperation(email, new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(3, 0).Build(), default(CancellationToken));
			return (await request.SendAsync(requestManager, QueueId.ServiceRequests)).IsRegistered;
		}

		/// <summary>
		/// Only users who already have remember-me data get the new refresh token stored; others
		/// stay unremembered.
		/// </summary>
		void IHandle<ApiRefreshTokenChangedMessage>.Handle(ApiRefreshTokenChangedMessage m)
		{
			if (Disposed)
			{
				return;
			}

			if (string.IsNullOrEmpty(userDao.LoadSettings(m.UserId).RememberMe))
			{
				return;
			}

			PersistRememberUser(m.UserId, m.RefreshToken, _ => true);
		}

		/// <summary>
		/// Updates the account-set flag only when the refreshed user is the logged one.
		/// </summary>
		void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
		{
			if (Disposed)
			{
				return;
			}
			
			if (message?.User != null && message.User.Id == LoggedUserId)
			{
				LoggedUserAccountSet = message.User.AccountSet;
			}
		}

		/// <summary>
		/// The caller name comes from the public method, passed on by DoApiSignIn, and prefixes
		/// each log line. The guard runs before the try, so a rejected overlapping call leaves the
		/// running login's flag set.
		/// </summary>
		private async Task<LoggedUserInfo> DoSignIn(
			AuthType authType,
			Func<Task<OAuth2Token>> tokenRetrieve,
			Func<Task<LoginUserData>> userDataRetrieve,
			bool rememberMe,
			[System.Runtime.CompilerServices.CallerMemberName] string caller = null)
		{
			CheckAndSetLoginInProgress();

			if (IsDebugLoggingEnabled)
			{
				log.Debug(caller + " starting");
			}

			try
			{
				OAuth2Token token = await tokenRetrieve();
				if (IsDebugLoggingEnabled)
				{
					log.Debug(caller + " token retrieve ok");
				}
				UserData userData = await LoginUserByToken(token, userDataRetrieve);
            
				// Settings must exist first, since PersistRememberUser does nothing without them.
				userDao.CreateSettingsIfNotExist(userData.Id);
				// Without rememberMe the null token clears any stored remember-me value.
				SetRememberUser(userData.Id, rememberMe ? token : null);

				InitAfterLogin(userData);
				loginInProgress = false;
				return new LoggedUserInfo(userData, userDao.LoadSettings(userData.Id));
			}
			catch (Exception ex)
			{
				log.Warn(ex, caller + " failed: " + ex.Message);
				loginInProgress = false;
            
				// Both Firebase and API sessions are dropped before the adapter turns the
				// exception into the one for this auth type.
				authAdapter.SignOut();
				apiManager.Logout();
				
				throw authAdapter.HandleAuthException(ex, authType);
			}
		}

		/// <summary>
		/// User data comes from the API through WaitForAccountCreating and is marked fresh.
		/// </summary>
		private async Task<LoggedUserInfo> DoApiSignIn(
			AuthType authType,
			Func<Task<OAuth2Token>> tokenRetrieve,
			int numRetries,
			bool rememberMe,
			[System.Runtime.CompilerServices.CallerMemberName] string caller = null)
		{
			return await DoSignIn(
				authType,
				tokenRetrieve,
				async () =>
				{
					UserData userData = await WaitForAccountCreating(numRetries);
					return new LoginUserData
					{
						UserData = userData,
						FreshData = true
					};
				},
				rememberMe,
				caller);
		}

		/// <summary>
		/// User data plus whether it came from the server (true) or local storage (false), passed
		/// to the user container.
		/// </summary>
		private class LoginUserData
		{
			public UserData UserData { get; set; }
			public bool FreshData { get; set; }
		}

		private void CheckAndSetLoginInProgress()
		{
			if (loginInProgress)
			{
				throw new InvalidOperationException("Login already running");
			}

			loginInProgress = true;
		}

		/// <summary>
		/// Decrypts the stored remember-me value, requires the user to exist locally, and trades
		/// the value for a token through the persist service; each missing or invalid step throws,
		/// which DoSignIn reports and LoginUserById turns into a cleared remember-me.
		/// </summary>
		private async Task<OAuth2Token> GetRememberedToken(int userId)
		{
			string oauthToken = DecryptRememberMe(GetRememberMe(userId));
			if (string.IsNullOrEmpty(oauthToken))
			{
				throw new NullReferenceException("Refresh token null or empty");
			}
			
			if (userDao.Load(userId) == null)
			{
				throw new Exception($"User {userId} does not exist");
			}

			OAuth2Token tokenToRestore = await userPersistService.GetRestoredUser(oauthToken);
			if (tokenToRestore == null || !tokenToRestore.IsAccessTokenValid())
			{
				throw new NullReferenceException("OAuth token null or empty");
			}

			return tokenToRestore;
		}

		/// <summary>
		/// Settings are loaded here, after SetRememberUser may have changed them.
		/// </summary>
		private void InitAfterLogin(UserData userData)
		{
			var loggedUserInfo = new LoggedUserInfo(userData, userDao.LoadSettings(userData.Id));
			userContainer.Init(loggedUserInfo);
		}

		/// <summary>
		/// NotFound is treated as transient, so for sign-up a missing account is retried for up to
		/// 10 attempts at a constant interval before failing.
		/// </summary>
		private static async Task<UserData> WaitForAccountCreating(int attempts)
		{
			ApiOperationGetUser request = new ApiOperationGetUser(null,
				new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(attempts, LoadingUserDataAttemptInterval)
					.WithCustomTransientHttpStatus(HttpStatusCode.NotFound).Build());
			return await request.SendAsync(true);
		}

		private void SetRememberUser(int userId, OAuth2Token token)
		{
			SaveLoggedUser(userId);
			GetAndSavePersistToken(userId, token);
		}

		private void GetAndSavePersistToken(int userId, OAuth2Token token)
		{
			if (token == null)
			{
				RemoveRememberMe(userId);
				return;
			}

			// Runs without awaiting, so the login returns before the token is stored; the
			// continuation is posted to the calling synchronization context, which must exist. On
			// failure the startup user is cleared only if it is still the logged one, and
			// remember-me data is removed.
			userPersistService.GetPersistToken(token).ContinueWith(pTokenRes =>
			{
				if (pTokenRes.Status == TaskStatus.RanToCompletion)
				{
					PersistRememberUser(userId, pTokenRes.Result);
				}
				else
				{
					log.Warn(pTokenRes.Exception, "Obtaining persist token was not successful");
					if (userId == LoggedUserId)
					{
						SaveLoggedUser(NoRememberedLoggedUserId);
					}

					RemoveRememberMe(userId);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private async Task<UserData> LoginUserByToken(OAuth2Token token, Func<Task<LoginUserData>> userDataProvider)
		{
			if (token == null)
			{
				throw new ArgumentNullException(nameof(token));
			}
         
			// Token service and user cancellation scope are initialized before the user data
			// fetch, which for API sign-ins sends a request.
			oAuthTokenService.Init(token, userPersistService);
			cancellationManager.UserInit();

			LoginUserData loginUserData = await userDataProvider();
			oAuthTokenService.SetUserId(loginUserData.UserData.Id);

			userDao.Save(loginUserData.UserData);
			
			loggingManager.SetUser(loginUserData.UserData.Username, loginUserData.UserData.Id.ToString(), loginUserData.UserData.Email);

			userContainer.Configure(loginUserData.UserData, loginUserData.FreshData, featureManager);
			// LoggedUserId is set only after the user is saved and configured.
			LoggedUserId = loginUserData.UserData.Id;
			LoggedUserAccountSet = loginUserData.UserData.AccountSet;

			return loginUserData.UserData;
		}

		private string GetRememberMe(int userId)
		{
			// Null when the user has no settings.
			return userDao.LoadSettings(userId)?.RememberMe;
		}

		/// <summary>
		/// A null shouldPersist means always write; missing settings are logged and skipped.
		/// </summary>
		private void PersistRememberUser(int userId, string refreshToken, Func<UserSettingsData, bool> shouldPersist = null)
		{
			UserSettingsData userSettings = userDao.LoadSettings(userId);
			if (userSettings == null)
			{
				log.Warn("PersistRememberUser settings is null, should not happen.");
				return;
			}

			if (shouldPersist?.Invoke(userSettings) ?? true)
			{
				userSettings.RememberMe = EncryptRememberMe(refreshToken);
				userDao.SaveSettings(userSettings);
			}
		}

		private void SaveLoggedUser(int userId)
		{
			// The lambda returns false when the id is unchanged, so no save is needed.
			settingsManager.SaveIf(s =>
			{
				if (s.LoggedUser == userId)
				{
					return false;
				}

				s.LoggedUser = userId;
				return true;
			});
		}

		private static string EncryptRememberMe(string token)
		{
			return token.EncryptAscii();
		}

		/// <summary>
		/// Decryption errors are logged and turned into null, which GetRememberedToken treats as a
		/// missing token.
		/// </summary>
		private static string DecryptRememberMe(string token)
		{
			try
			{
				return token.DecryptAscii();
			}
			catch (Exception ex)
			{
				log.Error(ex, "DecryptRememberMe failed with: " + ex.Message);
			}

			return null;
		}
	}

	/// <summary>
	/// Binds a token provider to one cancellation token used for every access-token request and
	/// invalidation.
	/// </summary>
	public class OAuthTokenOnTimeContainer : IOAuthTokenContainer
	{
		private readonly IOAuthTokenProvider oAuthTokenProvider;
		private readonly CancellationToken cancellationToken;

		public OAuthTokenOnTimeContainer(IOAuthTokenProvider oAuthTokenProvider, CancellationToken cancellationToken)
		{
			this.oAuthTokenProvider = oAuthTokenProvider;
			this.cancellationToken = cancellationToken;
		}

		public async Task<string> GetAccessTokenAsync()
		{
			return await oAuthTokenProvider.GetAccessTokenAsync(cancellationToken);
		}

		public void InvalidateGrantToken()
		{
			oAuthTokenProvider.InvalidateGrantToken(cancellationToken);
		}
	}
}
