namespace Sydenor.Backend.LorvaVo
{
    /// <summary>
    /// State of the partner (Tg) device login. A B2B device without a logged-in user runs as a
    /// guest, and keeps its data apart.
    /// </summary>
    public class TgManager
    {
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
    }
}
