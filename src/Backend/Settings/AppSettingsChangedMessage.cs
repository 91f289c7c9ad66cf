/*
 * Carries saved settings to subscribers after AppSettingsManager stores a change. Data is the same
 * object that was just saved.
 */
namespace Sydenor.Backend.Settings
{
    public class AppSettingsChangedMessage
    {
        public AppSettingsData Data { get; private set; }

        public AppSettingsChangedMessage(AppSettingsData data)
        {
            Data = data;
        }
    }
}
