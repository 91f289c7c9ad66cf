// Stand-in for the Facebook SDK's FB: the plugin's sign-in. This desktop player has no native
// Facebook login (the program signs in to Facebook through its embedded browser instead), so a
// login answers that it is not available.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        private const string NotAvailable = "Facebook login is not available on this desktop player";

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Never true: no login succeeds.
        /// </summary>
        public static bool IsLoggedIn
        {
            get { return false; }
        }

        /// <summary>
        /// Ready at once; the callback runs before Init returns.
        /// </summary>
        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogOut()
        {
        }

        /// <summary>
        /// The callback runs before the call returns, with a result that is not cancelled and
        /// carries the error that login is not available, and no access token.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("FB.Init has not been called.");
            }
            callback?.Invoke(new LoginResult(false, NotAvailable, null));
        }
    }
}
