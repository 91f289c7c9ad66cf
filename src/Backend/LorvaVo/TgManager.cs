using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.User;

namespace Sydenor.Backend.LorvaVo
{
    /// <summary>
    /// State of the partner (Tg) device login. A B2B device without a logged-in user runs as a
    /// guest, and keeps its data apart.
    /// The partner's own software reports the login, the subscription and the signed-in user, and
    /// opens the device's Bluetooth and volume settings. This build has no partner software, so no
    /// status is reported (Unknown) and there is no partner user.
    /// </summary>
    public class TgManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(TgManager));

        public static TgSubscriptionStatusData TgSubscriptionStatus { get; } = new TgSubscriptionStatusData();

        public static bool IsB2B()
        {
            return TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BNotLogged
                || TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BLogged;
        }

        public static bool IsB2BGuest()
        {
            return TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BNotLogged;
        }

        /// <summary>
        /// The app may start only with a valid login and user, and a B2B guest only while the
        /// facility's subscription is active.
        /// </summary>
        public static bool CanStartApp()
        {
            if (IsB2BGuest() && !TgSubscriptionStatus.SubscriptionActive)
            {
                return false;
            }

            return IsUserValid() && IsLoginValid();
        }

        /// <summary>
        /// Unknown (no status reported) and a consumer device with nobody logged in are not valid
        /// logins; a B2B device without a user is, as a guest.
        /// </summary>
        public static bool IsLoginValid()
        {
            switch (TgSubscriptionStatus.TgLoginStatus)
            {
                case TgLoginStatus.B2CAdmin:
                case TgLoginStatus.B2CSharing:
                case TgLoginStatus.B2BNotLogged:
                case TgLoginStatus.B2BLogged:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A logged-in status needs a partner user with an id and an email; statuses without a
        /// logged-in user have none to check.
        /// </summary>
        public static bool IsUserValid()
        {
            switch (TgSubscriptionStatus.TgLoginStatus)
            {
                case TgLoginStatus.B2CAdmin:
                case TgLoginStatus.B2CSharing:
                case TgLoginStatus.B2BLogged:
                    return UserId() > 0 && !string.IsNullOrEmpty(UserEmail());
                default:
                    return true;
            }
        }

        /// <summary>
        /// The partner user's id; 0 when there is no partner user.
        /// </summary>
        public static int UserId()
        {
            return 0;
        }

        public static string UserEmail()
        {
            return null;
        }

        public static string UserName()
        {
            return null;
        }

        /// <summary>
        /// Without a partner user these are the app's defaults for a new user.
        /// </summary>
        public static UserGender UserGender()
        {
            return User.UserGender.Male;
        }

        public static UnitSystem UserUnits()
        {
            return UnitSystem.Metric;
        }

        /// <summary>
        /// Opens the partner device's Bluetooth settings.
        /// </summary>
        public static void Bt()
        {
            log.Info("No partner software to open the Bluetooth settings");
        }

        /// <summary>
        /// Opens the partner device's volume settings.
        /// </summary>
        public static void Volume()
        {
            log.Info("No partner software to open the volume settings");
        }

        /// <summary>
        /// Asks the partner software for the API tokens of its signed-in user; null when there is
        /// none to ask.
        /// </summary>
        public Task<OAuth2Token> RequestOAuth()
        {
            log.Info("No partner software to request the partner user's tokens");
            return Task.FromResult<OAuth2Token>(null);
        }

        /// <summary>
        /// As RequestOAuth, for a user already stored on this device.
        /// </summary>
        public Task<OAuth2Token> RequestSavedUserOAuth(UserData user)
        {
            log.Info($"No partner software to request the tokens of user {user?.Id}");
            return Task.FromResult<OAuth2Token>(null);
        }

        /// <summary>
        /// Hands a finished activity to the partner software for its own records.
        /// </summary>
        public Task SendTgActivityAsync(ActivityDataNew activity)
        {
            log.Info($"No partner software to take the activity of route {activity?.RouteId}");
            return Task.CompletedTask;
        }
    }
}
