/*
 * Holds a Tg login status, Unknown until set, and whether a subscription is active.
 */
namespace Sydenor.Backend.LorvaVo
{
    public class TgSubscriptionStatusData
    {
        public TgLoginStatus TgLoginStatus { get; set; } = TgLoginStatus.Unknown;

        public bool SubscriptionActive { get; set; }
    }
}
