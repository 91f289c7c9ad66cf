/*
 * Implements the key-value storage contract directly on Unity's PlayerPrefs; writes are written to
 * disk when Save is called or when Unity saves them itself.
 */
using UnityEngine;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
    /// <summary>
    /// The key-value store of the player's preferences.
    /// </summary>
    public class PlayerPrefsKeyValueStorage : IKeyValueStorage
    {
        public void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public string GetString(string key)
        {
            // Returns null for a missing key instead of PlayerPrefs' empty-string default, so
            // callers can tell an absent key from an empty value.
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
        }

        public void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
