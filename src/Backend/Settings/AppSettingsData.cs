/*
 * Holds the application settings stored as JSON. The field initialisers are the defaults a fresh
 * instance gets: video quality 720, graphics level 2 and sounds on.
 */
namespace Sydenor.Backend.Settings
{
    public class AppSettingsData
    {
        public const int DefaultVideoQuality = 720;
        
        public int LoggedUser;
        public int VideoQuality = DefaultVideoQuality;
        public int GraphicsQuality = 2;
        public string Lang;

        public bool SoundsEnabled = true;
        public bool UseGlobalBike;
        public string AppVersion;
    }
}
