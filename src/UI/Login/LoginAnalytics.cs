/*
 * Analytics event for a login attempt that records the login type, success and detailed result as
 * parameters. SetType must run before Send, or nothing is sent.
 */
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// The user_login_action event: how the user signed in, whether it worked and the detailed
    /// result.
    /// </summary>
    public class LoginAnalytics : SimpleAnalyticsBase
    {
        public enum LoginResult
        {
            IdSuccess,
            IdFailed,
            CredentialsSuccess,
            CredentialsInvalid,
            FacebookSuccess,
            FacebookFailed,
            AppleSuccess,
            AppleLoginUnsupported,
            AppleLoginCancelled,
            AppleLoginUnknownFail
        }

        public LoginAnalytics(IAnalyticEventManager analyticEventManager)
            : base(analyticEventManager, AnalyticConstants.LoginSignup.LoginEventName)
        {
        }

        /// <summary>
        /// Returns itself so a call can be chained into Send; the enums are stored by their names.
        /// </summary>
        public LoginAnalytics SetType(LoginType type, bool success, LoginResult result)
        {
            eventDataCollector.WithParameterValue(AnalyticConstants.LoginSignup.LoginTypeParameterName, type.ToString());
            eventDataCollector.WithParameterValue(AnalyticConstants.LoginSignup.LoginSuccessParameterName, success);
            eventDataCollector.WithParameterValue(AnalyticConstants.LoginSignup.LoginResultParameterName, result.ToString());
            return this;
        }

        /// <summary>
        /// Sends only after SetType has given the login result.
        /// </summary>
        public override async Task Send()
        {
            // Without a result parameter the call finishes without sending.
            if (eventDataCollector.ContainParams(AnalyticConstants.LoginSignup.LoginResultParameterName))
            {
                await eventDataCollector.SendAsync();
            }
        }
    }
}
