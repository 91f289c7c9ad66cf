/*
 * Persists application settings as one JSON entry under the 'settings' key in storage. Load, Save
 * and RemoveAll all act on that single entry.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Settings
{
    public class AppSettingsDao : BaseDao
    {
        private const string storageKey = "settings";

        public AppSettingsData Load()
        {
           return storage.LoadJson<AppSettingsData>(storageKey);
        }

        public void Save(AppSettingsData settings)
        {
            storage.SaveJson(storageKey, settings);
        }

        public override void RemoveAll()
        {
            storage.Delete(storageKey);
        }
    }
}
