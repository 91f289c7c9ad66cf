/*
 * Gets a Facebook access token through the Facebook Unity SDK. The constructor starts SDK
 * initialization unless it is already done, and fbInitCompletion lets SignInWithFacebookAsync wait
 * for it; sign-in then ends any existing SDK session, asks for public_profile and email read
 * permissions, and completes the base result from the login callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Facebook.Unity;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public class NativeFacebookAuthProvider : BaseFacebookAuthProvider, IFacebookAuthProvider
    {   
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Completed with true once the SDK is initialized, either at construction or in the Init
        /// callback.
        /// </summary>
        private readonly TaskCompletionSource<bool> fbInitCompletion;
        
        private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && AppConfig.DebugUserAuth;

        public NativeFacebookAuthProvider()
        {
            fbInitCompletion = new TaskCompletionSource<bool>();

            if (FB.IsInitialized)
            {
                log.Info("Facebook plugin is initialized");
                fbInitCompletion.SetResult(true);
                return;
            }

            log.Info("Facebook plugin try to init");
            FB.Init(FacebookInitComplete);
        }

        private void FacebookInitComplete()
        {
            log.Info("Facebook plugin initialization complete");
            fbInitCompletion.SetResult(true);
        }

        public async Task<FacebookAuthResult> SignInWithFacebookAsync()
        {
            if (IsDebugLoggingEnabled)
            {
                log.Debug("Try to obtain facebook access token with native plugin");
            }
            
            // A sign-in started right after construction waits here until FB.Init finishes.
            await fbInitCompletion.Task;

            if (FB.IsLoggedIn)
            {
                if (IsDebugLoggingEnabled)
                {
                    log.Debug("Facebook native plugin contains logged user, need to be logout");
                }
                // Clears the SDK's existing session before requesting a new login.
                FB.LogOut();
            }

            FB.LogInWithReadPermissions(
                new List<string> {"public_profile", "email"},
                fbResult =>
                {
                    // Null or cancelled results and a non-empty Error string all give a failed
                    // result; otherwise the token string is returned.
                    if (fbResult is null || fbResult.Cancelled)
                    {
                        log.Info("Facebook native plugin return: login cancelled");
                        SetResult(new FacebookAuthResult());
                        return;
                    }
                    
                    if (!string.IsNullOrEmpty(fbResult.Error))
                    {
                        log.Error("Facebook native plugin return: {0}", fbResult.Error);
                        SetResult(new FacebookAuthResult());
                        return;
                    }
                    
                    log.Info("Facebook native plugin return: access token");
                    SetResult(new FacebookAuthResult(fbResult.AccessToken.TokenString));
                });
            
            // Completed by the login callback above through SetResult.
            return await Result.Task;
        }
    }
}
