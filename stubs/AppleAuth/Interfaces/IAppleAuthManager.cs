// Stand-in for the Sign in with Apple plugin's IAppleAuthManager: starts a login and hands out its callbacks.
using System;

namespace AppleAuth.Interfaces
{
    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);

        /// <summary>
        /// Runs the callbacks of logins that have finished; called regularly.
        /// </summary>
        void Update();
    }
}
