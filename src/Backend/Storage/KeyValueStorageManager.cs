/*
 * Keeps each string under its own key in a key-value store, plus one index entry that lists every
 * stored key joined by newlines. Writes and deletes change the entry and the index under one lock
 * and then call Save, so both are committed together. FindNewKey and GetSubKeys never read the
 * entries themselves: they answer from the index alone, splitting keys into parts at
 * StorageManager.KeySeparator. Any write that bypasses the index leaves those two queries blind to
 * the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage.KeyValueStorage;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Storage for platforms without a usable file system (tvOS): every key is an entry of a
    /// key-value store, and an index entry lists the keys so that sub keys can be found.
    /// </summary>
    public class KeyValueStorageManager : IStorageManager
    {
        /// <summary>
        /// Holds the whole key list as one newline-joined string; LoadIndex splits it at newlines,
        /// so a stored key must not contain a newline or it comes back as two keys.
        /// </summary>
        private const string IndexKey = "storage.keys";

        /// <summary>
        /// MoveError copies a value to key + this suffix without adding the copy to the index, so
        /// GetSubKeys and FindNewKey do not see the copy.
        /// </summary>
        private const string ErrorSuffix = ".err";

        private readonly IKeyValueStorage keyValueStorage;

        /// <summary>
        /// Serializes every load-change-save of the index; without it, two saves could each load
        /// the index, add their own key, and the later SaveIndex would drop the other key.
        /// </summary>
        private readonly object storageLock = new object();

        public KeyValueStorageManager()
        {
            this.keyValueStorage = new PlayerPrefsKeyValueStorage();
        }

        /// <summary>
        /// There is no folder behind this storage.
        /// </summary>
        public string Dir => string.Empty;

        /// <summary>
        /// Reads the entry directly; the index is neither consulted nor changed.
        /// </summary>
        public string LoadString(string key)
        {
            lock (storageLock)
            {
                return keyValueStorage.GetString(key);
            }
        }

        public void SaveString(string key, string str)
        {
            // A null text deletes the key and its index line instead of storing anything.
            if (str == null)
            {
                Delete(key);
                return;
            }

            lock (storageLock)
            {
                keyValueStorage.SetString(key, str);
                // The index is rewritten only when the key is new, because HashSet.Add returns
                // false for a key already listed.
                var keys = LoadIndex();
                if (keys.Add(key))
                {
                    SaveIndex(keys);
                }

                // One Save commits the value and any index change together.
                keyValueStorage.Save();
            }
        }

        public void MoveError(string key)
        {
            lock (storageLock)
            {
                // A key with no value leaves the store and the index untouched.
                var value = keyValueStorage.GetString(key);
                if (value == null)
                {
                    return;
                }

                // The copy is written before RemoveKeys deletes the original and saves, so the
                // value is still held under one key or the other.
                keyValueStorage.SetString(key + ErrorSuffix, value);
                RemoveKeys(new[] { key });
            }
        }

        public void Delete(string key)
        {
            lock (storageLock)
            {
                RemoveKeys(new[] { key });
            }
        }

        public void DeleteAll(string key)
        {
            lock (storageLock)
            {
                // The separator in the prefix keeps siblings apart: for key "users/1" the prefix
                // "users/1/" matches "users/1/a" but not "users/10".
                var prefix = key + StorageManager.KeySeparator;
                RemoveKeys(LoadIndex().Where(k => k == key || k.StartsWith(prefix, StringComparison.Ordinal)).ToList());
            }
        }

        public int FindNewKey(Func<int, string> format)
        {
            lock (storageLock)
            {
                var keys = LoadIndex();
                // Tries 1, 2, 3 and so on, and returns the first number whose key is neither
                // indexed nor the start of an indexed key. For example, with "a/1" and "a/2/x"
                // indexed and format i => "a/" + i, it returns 3. The loop ends only when format
                // produces such a key.
                for (int i = 1; ; i++)
                {
                    var key = format(i);
                    var prefix = key + StorageManager.KeySeparator;
                    if (!keys.Any(k => k == key || k.StartsWith(prefix, StringComparison.Ordinal)))
                    {
                        return i;
                    }
                }
            }
        }

        /// <summary>
        /// Builds sub keys relative to key, from the index only. For key "u" and an indexed
        /// "u/1/a/b", searchLeaves gives "1", "1/a" and "1/a/b", while without it only "1" is
        /// added. The sorted set merges duplicates coming from different stored keys and orders the
        /// result ordinally.
        /// </summary>
        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
        {
            var prefix = key + StorageManager.KeySeparator;
            var result = new SortedSet<string>(StringComparer.Ordinal);
            lock (storageLock)
            {
                foreach (var stored in LoadIndex().Where(k => k.StartsWith(prefix, StringComparison.Ordinal)))
                {
                    var parts = stored.Substring(prefix.Length).Split(new[] { StorageManager.KeySeparator }, StringSplitOptions.None);
                    int depth = searchLeaves ? parts.Length : 1;
                    for (int i = 1; i <= depth; i++)
                    {
                        result.Add(string.Join(StorageManager.KeySeparator, parts.Take(i)));
                    }
                }
            }

            // The list is copied while this call runs, so callers get a snapshot that does not
            // depend on the lock.
            return result.ToList();
        }

        /// <summary>
        /// Callers must already hold storageLock. The method deletes each entry and its index line,
        /// then rewrites the index and saves even if nothing was listed.
        /// </summary>
        private void RemoveKeys(IReadOnlyCollection<string> removed)
        {
            var keys = LoadIndex();
            foreach (var key in removed)
            {
                keyValueStorage.DeleteKey(key);
                keys.Remove(key);
            }

            SaveIndex(keys);
            keyValueStorage.Save();
        }

        private HashSet<string> LoadIndex()
        {
            var index = keyValueStorage.GetString(IndexKey);
            // An absent or empty index gives an empty set; splitting an empty string would
            // otherwise produce one empty key.
            return string.IsNullOrEmpty(index)
                ? new HashSet<string>()
                : new HashSet<string>(index.Split('\n'));
        }

        private void SaveIndex(HashSet<string> keys)
        {
            keyValueStorage.SetString(IndexKey, string.Join("\n", keys));
        }
    }
}
