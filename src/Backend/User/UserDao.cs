/*
 * Persists users and their settings as JSON through the storage manager, with one key directory
 * per user id under a shared user root. Load and LoadSettings return null for any stored object
 * that fails CheckId against the requested id and key, so a mismatched record looks the same as a
 * missing one. GetAll walks the root's sub-keys and loads each one that parses as an integer.
 * RemoveAll uses that list to delete each user's whole directory. LoadSettings can build default
 * settings stamped with the current platform version without saving them, and
 * CreateSettingsIfNotExist is what persists those defaults.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public class UserDao : BaseDao
    {
        private readonly string currentPlatformVersion;
    
        public UserDao(string currentPlatformVersion, IStorageManager storageManager = null) : base(storageManager)
        {
            this.currentPlatformVersion = currentPlatformVersion;
        }

        public UserData Load(int id)
        {
            var key = GetUserDataKey(id);
            var user = storage.LoadJson<UserData>(key);
            return CheckId(user, id, key) ? user : null;
        }
    
        public void Save(UserData user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            storage.SaveJson(GetUserDataKey(user.Id), user);
        }

        public override void RemoveAll()
        {
            // Only users that GetAll manages to load are deleted, so a directory whose user file
            // is missing or fails CheckId is left in place.
            var originUsers = GetAll();

            foreach (var user in originUsers)
            {
                storage.DeleteAll(GetUserDirKey(user.Id));
            }
        }

        public List<UserData> GetAll()
        {
            string userDirKey = StorageManager.CreateUserKey();
            IEnumerable<string> subKeys = storage.GetSubKeys(userDirKey, false);

            List<UserData> users = new List<UserData>();

            foreach (string subKey in subKeys)
            {
                // Sub-keys that are not integers, such as "abc", are skipped without an error.
                if (int.TryParse(subKey, out int id))
                {
                    var user = Load(id);
                    if (user != null)
                    {
                        users.Add(user);
                    }
                }
            }

            return users;
        }

        public UserSettingsData LoadSettings(int id, bool create = false)
        {
            var key = GetUserSettingsDataKey(id);
            var settings = storage.LoadJson<UserSettingsData>(key);
            settings = CheckId(settings, id, key) ? settings : null;
            
            if (settings == null && create)
            {
                // Settings created here are not saved; only CreateSettingsIfNotExist or
                // SaveSettings writes them.
                settings = new UserSettingsData {Id = id, AppVersion = currentPlatformVersion};
            }
            
            return settings;
        }

        public void CreateSettingsIfNotExist(int id)
        {
            // This first load, without create, tells whether stored settings exist; the second
            // call then builds the defaults that get saved.
            if (LoadSettings(id) != null)
            {
                return;
            }
            
            var settings = LoadSettings(id, true);
            SaveSettings(settings);
        }

        public void SaveSettings(UserSettingsData settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            storage.SaveJson(GetUserSettingsDataKey(settings.Id), settings);
        }

        private string GetUserDirKey(int id)
        {
            return StorageManager.CreateUserKey(id);
        }

        private string GetUserDataKey(int id)
        {
            return StorageManager.CreateUserKey(id, "user");
        }

        private string GetUserSettingsDataKey(int id)
        {
            return StorageManager.CreateUserKey(id, "settings");
        }
    }
}
