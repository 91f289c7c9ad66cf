/*
 * Shared base for menu controllers: each instance owns one analytics object from construction, and
 * static pass-throughs forward the Bluetooth and volume tile clicks to TgManager.
 */
using Sydenor.Backend.Analytics;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Menu
{
    public class MenuScreenControllerBase : BaseScreenController
    {
        public MenuScreenAnalytics Analytics { get; } = new MenuScreenAnalytics();
        public static void Bt()
        {
            Sydenor.Backend.LorvaVo.TgManager.Bt();
        }

        public static void Volume()
        {
            Sydenor.Backend.LorvaVo.TgManager.Volume();
        }
    }
}
