/*
 * Implements email and password sign-in and sign-up against the backend and turns auth failures
 * into exceptions carrying localized messages. Login sends a GetAccessTokenOperation through the
 * shared HttpRequestManager on the service-request queue. Sign-up sends an ApiOperationSignUp and
 * returns the token from its raw result. HandleAuthException logs each failure and maps it to a
 * BackendException, except invalid-client and invalid-grant errors, which pass through unchanged.
 * Facebook and Apple sign-in throw NotImplementedException, and sign-out does nothing.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login.ApiOperations;
using Sydenor.Backend.Settings;
using static Sydenor.I18n;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login
{
    [UsedImplicitly]
    public class BasicAuthAdapter : IAuthAdapter
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager requestManager;

        public BasicAuthAdapter()
        {
            // The request manager is resolved from the IoC container at construction, so it must
            // already be registered when this adapter is created.
            requestManager = IoC.Get<HttpRequestManager>();
        }

        public Task<OAuth2Token> SignInByFacebookTokenAsync(string accessToken)
        {
            throw new NotImplementedException();
        }

        public async Task<OAuth2Token> LoginByUserCredentialsAsync(string email, string password)
        {
            var authOperation = new GetAccessTokenOperation(email, password);
            var result = await authOperation.SendAsync(requestManager, QueueId.ServiceRequests);
            return result;
        }

        public async Task<OAuth2Token> SignUpByUserCredentialsAsync(string user, string password)
        {
            // no user name if email
            var defaultUsername = Guid.NewGuid().ToString().Substring(0, 24);
            var authOperation = new ApiOperationSignUp(defaultUsername, user, password);
            
            var result = await authOperation.SendRawAsync(true);
            
            return result.Token;
        }

        public Task<OAuth2Token> SignInByAppleTokensAsync(byte[] identityToken, byte[] authorizationCode, string rawNonce)
        {
            throw new NotImplementedException();
        }

        public void SignOut()
        {
           
        }

        public Exception HandleAuthException(Exception e, AuthType authType)
        {
            // Cases are tested in order, so the first matching exception type decides how the
            // error is mapped.
            switch (e)
            {
                // Invalid-client and invalid-grant errors are returned as the same instance rather
                // than wrapped, so callers can still test for those types.
                case OAuth2InvalidClientException _:
                case OAuth2InvalidGrantException _:
                    log.Warn(e, "{0} Sign in/up error: {1}", nameof(BasicAuthAdapter), e.Message);
                    return e;
                case OAuth2ErrorException aEx:
                    log.Warn(aEx, "{0} Sign in/up error: {1}, {2}", nameof(BasicAuthAdapter), aEx.Error.Code, aEx.Error.Description);
                    return new BackendException(GetLocalizedAuthErrorMessage(aEx.Error), aEx);
                case ApiErrorException apiEx:
                    log.Warn(apiEx, "{0} Sign in/up error: {1}, {2}", nameof(BasicAuthAdapter), apiEx.Error.Code, apiEx.Error.Message);
                    return new BackendException(GetLocalizedErrorMessage(apiEx.Error.Code), apiEx);
                default:
                    log.Warn(e, "{0} Sign in/up error: {1}", nameof(BasicAuthAdapter), e.Message);
                    return new BackendException(GetLocalizedErrorMessage(), e);
            }
        }

        private static string GetLocalizedAuthErrorMessage(OAuth2Error error)
        {
            // A null error or null code becomes an empty string and falls to the generic message;
            // upper-casing makes the match ignore letter case.
            switch (error?.Code?.ToUpper() ?? string.Empty)
            {
                case "EMAIL_NOT_FOUND":
                case "INVALID_PASSWORD":
                    return Other.Get("loginInvalidEmailOrPasswordError");
                case "USER_DISABLED":
                    return Other.Get("LoginUserDisabledErrorMessage");
                case "TOO_MANY_ATTEMPTS_TRY_LATER":
                    return Other.Get("LoginTooManyAttemptsErrorMessage");
                default:
                    return Other.Get("loginError");
            }
        }

        /// <summary>
        /// With the default of -1, and with any code other than 4081, the generic login error text
        /// is returned.
        /// </summary>
        private static string GetLocalizedErrorMessage(int errorCode = -1)
        {
            switch (errorCode)
            {
                case 4081:  // Duplicated user entry for Index 'users.email'
                    return Other.Get("signupAlreadySydenorUserByEmailAndPass", AppConfig.MyWeb);
                default:
                    return Other.Get("loginError");
            }
        }

    }
}
