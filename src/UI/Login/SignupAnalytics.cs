using System;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// The user_signup_action event: whether an e-mail sign-up worked, and if not, why.
    /// </summary>
    public class SignupAnalytics : SimpleAnalyticsBase
    {
        public enum SignupResult
        {
            Success,
            Failed
        }

        public SignupAnalytics(IAnalyticEventManager analyticEventManager)
            : base(analyticEventManager, AnalyticConstants.LoginSignup.SignupEventName)
        {
        }

        /// <summary>
        /// With an exception the sign-up counts as failed and its result is the exception's type
        /// name; otherwise the given result is sent.
        /// </summary>
        public SignupAnalytics SetType(SignupResult result = SignupResult.Failed, Exception exception = null)
        {
            var success = exception == null && result == SignupResult.Success;
            eventDataCollector.WithParameterValue(AnalyticConstants.LoginSignup.SignupSuccessParameterName, success);
            eventDataCollector.WithParameterValue(AnalyticConstants.LoginSignup.SignupResultParameterName, exception != null ? exception.GetType().Name : result.ToString());
            return this;
        }

        /// <summary>
        /// Sends only after SetType has given the sign-up result.
        /// </summary>
        public override async Task Send()
        {
            if (eventDataCollector.ContainParams(AnalyticConstants.LoginSignup.SignupResultParameterName))
            {
                await eventDataCollector.SendAsync();
            }
        }
    }
}
