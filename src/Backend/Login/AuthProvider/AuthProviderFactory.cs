/*
 * Picks the Facebook and Apple sign-in providers for the running build from BuildConfig platform
 * flags. The native Facebook provider serves Android and iOS, the browser one serves the editor,
 * Windows and macOS, and Apple sign-in exists only on iOS; any other platform gets an exception,
 * so callers can check the matching Is...Supported property first.
 */
using System;
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.Login.AuthProvider.Facebook;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;

namespace Sydenor.Backend.Login.AuthProvider
{
    public static class AuthProviderFactory
    {
        public static IFacebookAuthProvider GetFacebookAuthProvider(ScreensController screensController)
        {
            if (IsNativeFacebookAuthSupported)
            {
                return new NativeFacebookAuthProvider();
            }

            if (IsBrowserFacebookAuthSupported)
            {
                // The browser provider needs the screens controller to push its login overlay.
                return new BrowserFacebookAuthProvider(screensController);
            }

            throw new Exception("Facebook auth. is not supported for current platform");
        }

        public static bool IsNativeFacebookAuthSupported
        {
            get
            {
                var buildConfig = BuildConfig.GetInstance();
                return buildConfig.IsAndroid || buildConfig.IsIOs;
            }
        }

        public static bool IsBrowserFacebookAuthSupported
        {
            get
            {
                var buildConfig = BuildConfig.GetInstance();
                return buildConfig.IsEditor || buildConfig.IsWin || buildConfig.IsOsx;
            }
        }

        /// <summary>
        /// True exactly when GetFacebookAuthProvider returns a provider instead of throwing.
        /// </summary>
        public static bool IsFacebookAuthSupported => IsBrowserFacebookAuthSupported || IsNativeFacebookAuthSupported;

        public static bool IsAppleLoginSupported
        {
            get
            {
                var buildConfig = BuildConfig.GetInstance();
                return buildConfig.IsIOs;
            }
        }

        public static IAppleAuthProvider GetAppleAuthProvider()
        {
            if (IsAppleLoginSupported)
            {
                return new NativeAppleAuthProvider();
            }
            
            // Thrown on every platform except iOS, as IsAppleLoginSupported predicts.
            throw new Exception("Apple auth. is not supported for current platform");
        }
    }
}
