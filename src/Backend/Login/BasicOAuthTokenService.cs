/*
 * Holds the signed-in user's OAuth2 token, hands out its access token and renews it through the
 * IUserRefreshService set by Init. GetAccessTokenAsync runs CheckAsync; for an expired token this
 * goes RefreshTokenAsync, then ForceRefreshTokenAsync, then InternalRefreshTokenAsync, each stage
 * wrapped in its own OnlyOneTask. RefreshAsync separately renews the token ahead of expiry when
 * the ConstantRetryCheck scheduled by NextTokenRefreshTime is due. Every token change goes through
 * SetUserToken, which publishes change messages; a failed forced refresh clears the token and
 * publishes a forced logout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using HtmlAgilityPack;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login
{
    public class BasicOAuthTokenService : EventAggregatorSubscriber,
        IOAuthTokenService,
        IOAuthTokenProvider,
        IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        ///     Current user OAuth token.
        ///     Is not being null in "normal" case.
        /// </summary>
        private OAuth2Token token;

        private IUserRefreshService userRefreshService;

        /// <summary>
        /// There is one wrapper per refresh stage; the code starts a stage with GetOrInvokeAsync,
        /// waits for a running one with AwaitIfRunningAsync and reads Get to see whether one is
        /// under way.
        /// </summary>
        private readonly OnlyOneTask<bool> refreshTokenTask;
        private readonly OnlyOneTask<bool> forceRefreshTokenTask;
        private readonly OnlyOneTask<OAuth2Token> refreshTokenInternalTask;

        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private readonly IJwtTokenDataProvider jwtTokenDataProvider;

        /// <summary>
        /// Do not rely on token to prevent unexpected behavior.
        /// </summary>
        private readonly ConstantRetryCheck accessTokenRefreshCheck;

        /// <summary>
        /// Debug output here needs both the logger's debug level and the DebugApiOperation config
        /// flag.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugApiOperation;

        public BasicOAuthTokenService([NotNull] IEventAggregator messenger, [NotNull] ICurrentDateTimeProvider currentDateTimeProvider, 
            [NotNull] IJwtTokenDataProvider jwtTokenDataProvider) : base(messenger, true)
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            this.jwtTokenDataProvider = jwtTokenDataProvider ?? throw new ArgumentNullException(nameof(jwtTokenDataProvider));

            refreshTokenTask = new OnlyOneTask<bool>(RefreshTokenAsync);
            forceRefreshTokenTask = new OnlyOneTask<bool>(ForceRefreshTokenAsync);
            refreshTokenInternalTask = new OnlyOneTask<OAuth2Token>(InternalRefreshTokenAsync);

            accessTokenRefreshCheck = new ConstantRetryCheck(this.currentDateTimeProvider);
        }

        public bool HasUserToken => token != null;
        public bool HasValidUserAccessToken => token != null && token.IsAccessTokenValid();

        public int UserId { get; private set; }

        public string FirebaseUid { get; private set; }

        public DateTime? TokenExpiration => token?.ExpiredAt;

        /// <summary>
        /// Cancellation is checked both before and after CheckAsync, so a token cancelled during a
        /// refresh throws instead of returning the access token.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(CancellationToken ct, bool force = false)
        {
            ct.ThrowIfCancellationRequested();

            await CheckAsync(force, ct);

            ct.ThrowIfCancellationRequested();

            return GetAccessToken();
        }

        public void InvalidateGrantToken(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Force refresh guaranteed with OnlyOneTask
            // not awaiting by purpose here ...
            // ReSharper disable once UnusedVariable
            var unawital = forceRefreshTokenTask.GetOrInvokeAsync(ct);
        }

        /// <summary>
        /// CheckAsync is started without awaiting, so the container is returned at once while any
        /// needed refresh runs on.
        /// </summary>
        public IOAuthTokenContainer GetTokenContainer(CancellationToken ct)
        {
            // To force service to actualize token
            // ReSharper disable once UnusedVariable
            CheckAsync(false, ct);

            return new OAuthTokenOnTimeContainer(this, ct);
        }

        public void Init(OAuth2Token newToken, IUserRefreshService refreshService)
        {
            userRefreshService = refreshService;
            SetUserToken(newToken);
        }

        /// <summary>
        /// Messages are published and the refresh schedule is set before the field is swapped at
        /// the end, so while they are published the token field still holds the previous value. A
        /// new token with the same access token only replaces the field.
        /// </summary>
        public void SetUserToken(OAuth2Token newToken)
        {
            if (newToken != null)
            {
                // New token uploaded
                if (!string.Equals(newToken.AccessToken, token?.AccessToken))
                {
                    UpdateFirebaseUserUid(newToken.AccessToken);
                    
                    messenger.PublishOnCurrentThread(new ApiAccessTokenChangedMessage(UserId, newToken.AccessToken));
                    NextTokenRefreshTime(newToken);
                }
            }
            else
            {
                // Clearing the token stops the scheduled advance refresh, and the null message is
                // published only when a token was actually held, so repeated clears publish
                // nothing.
                accessTokenRefreshCheck.Stop();

                // Token was deleted and not being changed
                if (token != null)
                {
                    messenger.PublishOnCurrentThread(new ApiAccessTokenChangedMessage(UserId, null));
                }

                FirebaseUid = null;
            }

            Interlocked.Exchange(ref token, newToken);
        }

        private void UpdateFirebaseUserUid(string accessTokenValue)
        {
            try
            {
                // FirebaseUid comes from the user_id claim of the decoded access token; any decode
                // or lookup failure is logged and leaves it null rather than failing the token
                // update.
                var jwt = jwtTokenDataProvider.Decode(accessTokenValue);
                FirebaseUid = jwt.Payload["user_id"].ToString();
            }
            catch (Exception e)
            {
                log.Error(e, "Application can not parse FUID");
                FirebaseUid = null;
            }
        }

        public void SetUserId(int userId)
        {
            // Replacing one non-zero id with another is only logged, and the new value is stored
            // either way; zero is how Logout resets it.
            if (UserId != 0 && userId != 0)
            {
                log.Warn($"{nameof(BasicOAuthTokenService)} has already userId: {UserId}");
            }

            UserId = userId;
        }

        public void Logout()
        {
            // Dropping the refresh service as well makes RefreshTokenAsync return false until Init
            // is called again.
            Init(null, null);
            SetUserId(0);
        }

        public async Task RefreshAsync()
        {
            // The advance refresh does nothing without a token, before the retry check says it is
            // due, or while a forced or internal refresh is under way.
            if (token != null)
            {
                // No retry operation
                if (!accessTokenRefreshCheck.CheckRetry())
                {
                    return;
                }

                // In progress another refresh action
                if (forceRefreshTokenTask.Get() != null || refreshTokenInternalTask.Get() != null)
                {
                    return;
                }

                // Failures here are only debug-logged and the current token is kept, so an expired
                // one is dealt with later by CheckAsync on the next access-token request.
                try
                {
                    OnTokenRefreshed(await refreshTokenInternalTask.GetOrInvokeAsync());
                }
                catch (Exception e)
                {
                    if (Debug)
                    {
                        log.Debug(e, "Unable to refresh token in advance.");
                    }
                }
            }
        }

        internal OAuth2Token GetOAuth2Token()
        {
            return token;
        }

        internal string GetAccessToken()
        {
            return token?.AccessToken;
        }

        private async Task CheckAsync(bool force, CancellationToken ct)
        {
            // Any running refresh is awaited first, so the null and expiry tests below see the
            // token that refresh produced.
            await refreshTokenTask.AwaitIfRunningAsync();
            await forceRefreshTokenTask.AwaitIfRunningAsync();

            // With no token, the caller gets an invalid-grant exception.
            if (token == null)
            {
                throw new OAuth2InvalidGrantException("Auth token is not valid");
            }

            // An expired token is always refreshed; a token that is still valid is refreshed only
            // when force is set, and then goes straight to the forced stage.
            if (token.IsExpiredNow())
            {
                // try to refresh token
                // ReSharper disable once UnusedVariable
                await refreshTokenTask.GetOrInvokeAsync(ct);
            }
            else if (force)
            {
                // passively refresh token; force if needed
                // ReSharper disable once UnusedVariable
                await forceRefreshTokenTask.GetOrInvokeAsync(ct);
            }
        }

        private void OnInvalidGrant()
        {
            log.Warn($"OAuth: user must login again, id: {UserId}");

            messenger.PublishOnCurrentThread(new ApiForceLogoutMessage(UserId, false));
        }

        private void OnInvalidClient()
        {
            log.Warn($"OAuth: invalid app version: {UserId}");

            messenger.PublishOnCurrentThread(new ApiForceLogoutMessage(UserId, invalidClient: true));
        }

        private void OnTokenRefreshed(OAuth2Token result)
        {
            // This is computed before SetUserToken replaces the field, because the test compares
            // against the old refresh token; a refresh token that is new, valid and different is
            // announced after the update.
            var refreshTokenChanged = IsRefreshTokenRefreshed(result);

            SetUserToken(result);

            if (refreshTokenChanged)
            {
                messenger.PublishOnCurrentThread(new ApiRefreshTokenChangedMessage(UserId, result.RefreshToken));
            }
        }

        private bool IsRefreshTokenRefreshed(OAuth2Token result)
        {
            return result != null && result.IsRefreshTokenValid() && !string.Equals(result.RefreshToken, token?.RefreshToken);
        }

        private async Task<bool> RefreshTokenAsync(CancellationToken ct) // Called by CheckAsync
        {
            // Returns false without trying when there is no refresh service or token, or when
            // cancellation was requested.
            if (userRefreshService is null || token is null || ct.IsCancellationRequested)
            {
                return false;
            }

            // After waiting for a forced refresh already under way, expiry is tested again because
            // that refresh may have renewed the token; true means the token is current.
            await forceRefreshTokenTask.AwaitIfRunningAsync();

            if (ct.IsCancellationRequested)
            {
                return false;
            }

            if (token.IsExpiredNow())
            {
                return await forceRefreshTokenTask.GetOrInvokeAsync(ct); // Called by CheckAsync AND by InvalidateGrantToken
            }

            if (ct.IsCancellationRequested)
            {
                return false;
            }

            return true;
        }

        private async Task<bool> ForceRefreshTokenAsync(CancellationToken ct)
        {
            // Catch order matters: invalid-client and invalid-grant errors publish the matching
            // forced logout, clear the token and rethrow. Cancellation clears the token and
            // returns false. Any other failure is treated as an invalid grant and rethrown as
            // OAuth2InvalidGrantException with the same message.
            try
            {
                ct.ThrowIfCancellationRequested();

                var result = await refreshTokenInternalTask.GetOrInvokeAsync(ct);

                ct.ThrowIfCancellationRequested();

                OnTokenRefreshed(result);
            }
            catch (OAuth2InvalidClientException)
            {
                OnInvalidClient();
                SetUserToken(null);
                throw;
            }
            catch (OAuth2InvalidGrantException)
            {
                OnInvalidGrant();
                SetUserToken(null);
                throw;
            }
            catch (OperationCanceledException)
            {
                SetUserToken(null);
                return false;
            }
            catch (Exception e)
            {
                OnInvalidGrant();
                SetUserToken(null);
                throw new OAuth2InvalidGrantException(e.Message);
            }

            return true;
        }

        private async Task<OAuth2Token> InternalRefreshTokenAsync() // Called by RefreshAsync AND (ForceRefreshTokenAsync CALLED by RefreshTokenTask CALLED by CheckAsync AND by InvalidateGrantToken)
        {
            // The refresh request gets CancellationToken.None, so a caller's cancellation is
            // observed only after it completes; with no token, a null refresh token is sent.
            return await userRefreshService.Refresh(token?.RefreshToken, CancellationToken.None);
        }

        private void NextTokenRefreshTime(OAuth2Token token)
        {
            if (token == null)
            {
                return;
            }

            // Example: with 60 minutes left, the first advance refresh is set 50 minutes from now
            // (five sixths of the remaining time), with retries every 100 seconds (one
            // thirty-sixth) after that. An already expired token schedules nothing.
            var now = currentDateTimeProvider.GetNow();
            var remaind = token.ExpiredAt - now;

            if (remaind.TotalMilliseconds <= 0)
            {
                return;
            }

            var time = new DateTime(now.Ticks + remaind.Ticks * 5 / 6, DateTimeKind.Utc);

            var stepSize = new TimeSpan(remaind.Ticks / 36);

            accessTokenRefreshCheck.Activate(stepSize, time);

            if (Debug)
            {
                log.Debug("New access token has been set. The first refresh will be at " + 
                          $"{time:o} UTC with interval {stepSize} for further attempts.");
            }
        }
    }
}
