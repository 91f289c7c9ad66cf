/*
 * Carries a graphics quality value, set by the constructor and read-only outside the class.
 */
namespace Sydenor.UI.Menu.Settings
{
    public class GraphicsQualityChangedMessage
    {
        public int GraphicsQuality { get; private set; }

        public GraphicsQualityChangedMessage(int quality)
        {
            GraphicsQuality = quality;
        }
    }
}
