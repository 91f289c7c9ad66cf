using System;
using AiUnity.NLog.Core;
using fastJSON;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// JSON on top of the string storage. The parameters start as a copy of JSON.Parameters and
    /// the optional action adjusts them for one call; the StorageNiceJson setting writes indented
    /// JSON.
    /// </summary>
    public static class StorageManagerExtension
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(StorageManagerExtension));

        /// <summary>
        /// Returns default(T) when nothing is stored; an entry that does not parse is moved aside
        /// as an error entry and also gives default(T).
        /// </summary>
        public static T LoadJson<T>(this IStorageManager storage, string key, Action<JSONParameters> parametersSetup = null)
        {
            string json = storage.LoadString(key);
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }

            try
            {
                return JSON.ToObject<T>(json, FastJsonUtils.MakeCopy(JSON.Parameters, parametersSetup));
            }
            catch (Exception e)
            {
                log.Error(e, $"LoadJson: cannot deserialize {typeof(T)}, key: {key}");
                storage.MoveError(key);
                return default(T);
            }
        }

        /// <summary>
        /// Saving null deletes the entry.
        /// </summary>
        public static void SaveJson<T>(this IStorageManager storage, string key, T data, Action<JSONParameters> parametersSetup = null)
        {
            if (data == null)
            {
                storage.Delete(key);
                return;
            }

            var parameters = FastJsonUtils.MakeCopy(JSON.Parameters, parametersSetup);
            string json = AppConfig.StorageNiceJson ? JSON.ToNiceJSON(data, parameters) : JSON.ToJSON(data, parameters);
            storage.SaveString(key, json);
        }
    }
}
