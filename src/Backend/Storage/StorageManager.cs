/*
 * Stores the text of each key in a file under Dir, with the key parts turned into folders, and
 * writes a hash of the text in front of it. LoadString splits off the hash and checks it; a file
 * too short to hold a hash, or one whose check fails, is moved aside through MoveError and reads
 * as null. SaveString writes a temporary file and moves it over the target. File operations run
 * under one lock per instance, while path building and hash checks happen outside it. Static
 * helpers build keys, including per-user keys under the "users" folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Keeps each key as a file under Dir: the key parts are folders and the last part is the file
    /// name with the .data extension. Every file starts with the hash of its text, which is checked
    /// on load unless the StorageNoCheckHash setting is on.
    /// </summary>
    public class StorageManager : IStorageManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(StorageManager));

        /// <summary>
        /// Key parts are joined with this character, and it is swapped for the platform's directory
        /// separator when a path is built; KeyValueStorageManager splits keys with it too.
        /// </summary>
        public const string KeySeparator = "/";

        private const string UsersKey = "users";

        private const string DataExtension = ".data";

        private readonly object storageLock = new object();

        /// <summary>
        /// Without a folder argument, the data folder from AppConfig is used.
        /// </summary>
        public StorageManager(string dir = null)
        {
            Dir = dir ?? AppConfig.DataDir;
        }

        public string Dir { get; }

        public static string CreateKey(params object[] parts)
        {
            // Parts are formatted with the invariant culture, so numbers read the same under every
            // locale; for example CreateKey("users", 5, "x") gives "users/5/x".
            return string.Join(KeySeparator, parts.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The key of the folder that holds every user's folder.
        /// </summary>
        public static string CreateUserKey()
        {
            return CreateKey(UsersKey);
        }

        public static string CreateUserKey(int userId, params object[] parts)
        {
            // The user id comes right after the users part, so CreateUserKey(7, "settings") gives
            // "users/7/settings".
            return CreateKey(new object[] { UsersKey, userId }.Concat(parts).ToArray());
        }

        public string LoadString(string key)
        {
            string path = GetFilePath(key);
            string text;
            // Only the file read is locked; the length and hash checks run on the text afterwards.
            lock (storageLock)
            {
                text = FileUtils.ReadAllText(path);
            }

            // A null read returns null with nothing logged or moved.
            if (text == null)
            {
                return null;
            }

            // A text shorter than a hash cannot hold one, so the file is treated as broken and
            // moved aside.
            if (text.Length < SimpleHasher.HashStringLength)
            {
                log.Error($"LoadString: stored entry too short, key: {key}");
                MoveError(key);
                return null;
            }

            // The first HashStringLength characters are the hash, and everything after them is the
            // stored text.
            string hash = text.Substring(0, SimpleHasher.HashStringLength);
            string content = text.Substring(SimpleHasher.HashStringLength);
            // With StorageNoCheckHash on, any hash is accepted and only the length check above
            // still applies.
            if (!AppConfig.StorageNoCheckHash && !SimpleHasher.CheckHashUtf8(content, hash))
            {
                log.Error($"LoadString: hash does not match, key: {key}");
                MoveError(key);
                return null;
            }

            return content;
        }

        public void SaveString(string key, string str)
        {
            // A null text deletes the key's file instead of writing one.
            if (str == null)
            {
                Delete(key);
                return;
            }

            // An empty text has no hash, so a hash of the right length made of zeros stands in.
            string hash = SimpleHasher.HashUtf8(str) ?? new string('0', SimpleHasher.HashStringLength);
            string path = GetFilePath(key);
            // The text goes to a temporary file first and is then moved over the target with
            // overwrite, so a write that fails partway leaves the previous file in place.
            string tempPath = path + ".tmp";
            lock (storageLock)
            {
                FileUtils.WriteAllText(tempPath, hash + str);
                File.Move(tempPath, path, true);
            }
        }

        public void MoveError(string key)
        {
            string path = GetFilePath(key);
            lock (storageLock)
            {
                // A missing file is left alone.
                if (File.Exists(path))
                {
                    FilesystemUtils.MoveErrorFileToBak(path);
                }
            }
        }

        public void Delete(string key)
        {
            string path = GetFilePath(key);
            lock (storageLock)
            {
                FileUtils.DeleteFile(path);
            }
        }

        public void DeleteAll(string key)
        {
            // Removes the key's own file (key.data) and, recursively, its folder of sub keys.
            string dir = GetDirPath(key);
            lock (storageLock)
            {
                FileUtils.DeleteFile(GetFilePath(key));
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        public int FindNewKey(Func<int, string> format)
        {
            lock (storageLock)
            {
                // Returns the first number from 1 whose key has neither a .data file nor a folder.
                // For example, with users/1.data and a users/2 folder, format i => "users/" + i
                // gives 3.
                for (int i = 1; ; i++)
                {
                    string key = format(i);
                    if (!File.Exists(GetFilePath(key)) && !Directory.Exists(GetDirPath(key)))
                    {
                        return i;
                    }
                }
            }
        }

        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
        {
            var result = new List<string>();
            lock (storageLock)
            {
                // A null prefix makes the top-level names come out without a leading separator.
                AddSubKeys(GetDirPath(key), null, searchLeaves, result);
            }

            return result;
        }

        /// <summary>
        /// At each level, names of .data files (without extension) and folder names are merged into
        /// an ordinal set, so a key that has both a file and a folder is listed once. With
        /// searchLeaves, the method then descends into each folder and prefixes names with the path
        /// so far. Each level's names come before anything below it.
        /// </summary>
        private static void AddSubKeys(string dir, string prefix, bool searchLeaves, List<string> result)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }

            var keys = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var file in Directory.GetFiles(dir, "*" + DataExtension))
            {
                keys.Add(Path.GetFileNameWithoutExtension(file));
            }

            var subDirs = Directory.GetDirectories(dir).Select(Path.GetFileName).ToList();
            keys.UnionWith(subDirs);

            foreach (var name in keys)
            {
                result.Add(prefix == null ? name : CreateKey(prefix, name));
            }

            if (!searchLeaves)
            {
                return;
            }

            foreach (var subDir in subDirs)
            {
                AddSubKeys(Path.Combine(dir, subDir), prefix == null ? subDir : CreateKey(prefix, subDir), true, result);
            }
        }

        private string GetDirPath(string key)
        {
            return Path.Combine(Dir, key.Replace(KeySeparator, Path.DirectorySeparatorChar.ToString()));
        }

        private string GetFilePath(string key)
        {
            // A key's file sits beside its folder: "users/7" maps to the file users/7.data and the
            // folder users/7.
            return GetDirPath(key) + DataExtension;
        }
    }
}
