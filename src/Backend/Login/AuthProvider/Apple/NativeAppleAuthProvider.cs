/*
 * Runs the native Sign in with Apple flow and turns its callbacks into an awaitable
 * AppleAuthResult. SignInWithAppleAsync builds a hashed nonce, starts the AppleAuth login with
 * full-name and email scopes, and awaits a per-call TaskCompletionSource that the success or error
 * callback completes. The AppleAuth manager runs those callbacks from UpdateCallbacks, so the
 * caller must keep calling it while a sign-in is pending.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login.AuthProvider.Apple
{
    public class NativeAppleAuthProvider : IAppleAuthProvider
    {
        private readonly IAppleAuthManager appleAuthManager;

        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Debug output needs both the logger's debug level and the DebugUserAuth config flag.
        /// </summary>
        private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && AppConfig.DebugUserAuth;

        public NativeAppleAuthProvider()
        {
            var deserializer = new PayloadDeserializer();
            appleAuthManager = new AppleAuthManager(deserializer);
        }

        public async Task<AppleAuthResult> SignInWithAppleAsync()
        {
            // Unsupported platforms get an Unsupported status rather than an exception.
            if (!AppleAuthManager.IsCurrentPlatformSupported)
            {
                log.Warn("Sign in with Apple not supported");
                return new AppleAuthResult(SignInWithAppleStatus.Unsupported);
            }

            // The login args carry the nonce's Nonce value, while its RawNonce is returned in the
            // result for the later token exchange.
            var appleSessionNonce = CreateAppleSessionNonce();
            var loginArgs = new AppleAuthLoginArgs(
                LoginOptions.IncludeFullName | LoginOptions.IncludeEmail,
                appleSessionNonce.Nonce);

            if (IsDebugLoggingEnabled)
            {
                log.Debug("Try to call native login with apple ID.");
            }
            
            var result = new TaskCompletionSource<AppleAuthResult>();

            try
            {
                appleAuthManager.LoginWithAppleId(
                    loginArgs,
                    credential =>
                    {
                        if (IsDebugLoggingEnabled)
                        {
                            log.Debug("Calling native login with apple ID was successful");
                        }

                        // A credential of any other type yields Failed with no tokens.
                        if (!(credential is IAppleIDCredential appleIDCredential))
                        {
                            log.Error("Calling native login with apple ID problem: Credential is not instance IAppleIDCredential");
                            result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Failed));
                            return;
                        }
                        
                        if (IsDebugLoggingEnabled)
                        {
                            log.Debug("Try to call firebase method for apple login");
                        }

                        result.SetResult(new AppleAuthResult(appleIDCredential.IdentityToken,
                            appleIDCredential.AuthorizationCode,
                            appleSessionNonce.RawNonce,
                            SignInWithAppleStatus.Success));
                    },
                    error =>
                    {
                        // User cancellation maps to Cancelled; every other error code maps to
                        // Failed.
                        if (error.Code == (int)AuthorizationErrorCode.Canceled)
                        {
                            log.Info("Sign in with Apple cancelled");
                            result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Cancelled));
                            return;
                        }
                        
                        log.Error("Sign in with Apple fail " + error.LocalizedDescription);
                        result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Failed));
                    });

                // The result source is per call, so each sign-in waits for its own result.
                return await result.Task;
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown while starting LoginWithAppleId and reports them as
                // Failed.
                log.Error(ex, $"Apple auth error: {ex.Message}");
                return new AppleAuthResult(SignInWithAppleStatus.Failed);
            }
        }

        /// <summary>
        /// Generates a 32-character random raw nonce and pairs it with its SHA-256 hash from
        /// SimpleHasher.
        /// </summary>
        private static AppleLoginSessionNonce CreateAppleSessionNonce()
        {
            var rawNonce = TextUtils.GenerateRandomString(32);
            return new AppleLoginSessionNonce(SimpleHasher.GenerateSHA256NonceFromRawNonce(rawNonce), rawNonce);
        }
        
        /// <summary>
        /// Pumps the AppleAuth manager so queued login callbacks run; without repeated calls the
        /// task awaited in SignInWithAppleAsync does not complete.
        /// </summary>
        public void UpdateCallbacks()
        {
            appleAuthManager.Update();
        }
    }
}
