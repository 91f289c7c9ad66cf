using Sydenor.Translation;

namespace Sydenor.Backend.LorvaVo
{
    public static class TgLoginStatusExtension
    {
        /// <summary>
        /// The limited-access text for a partner subscription that is not active: a B2B device
        /// points at the facility, any other at the user's partner account.
        /// </summary>
        public static string GetLimitedAccessMessage(this TgLoginStatus status)
        {
            switch (status)
            {
                case TgLoginStatus.B2BNotLogged:
                case TgLoginStatus.B2BLogged:
                    return I18n.Dashboard.Get(Localization.SubscriptionLimitedAccessLorvavoFacility);
                default:
                    return I18n.Dashboard.Get(Localization.SubscriptionLimitedAccessLorvavo);
            }
        }
    }
}
