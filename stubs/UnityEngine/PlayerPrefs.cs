// Stand-in for the Unity engine's PlayerPrefs: key/value settings kept in playerprefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object sync = new object();

        private static Dictionary<string, JToken> values;

        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        public static string GetString(string key, string defaultValue = "")
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            Set(key, new JValue(value ?? ""));
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                Write();
            }
        }

        // The values of the file in the current persistentDataPath (read again when the host moves that path).
        private static Dictionary<string, JToken> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, JToken>();
                    loadedFrom = path;
                    if (File.Exists(path))
                    {
                        try
                        {
                            JObject o = JObject.Parse(File.ReadAllText(path));
                            foreach (KeyValuePair<string, JToken> pair in o)
                            {
                                values[pair.Key] = pair.Value;
                            }
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: unreadable " + path + ", starting empty: " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        private static void Set(string key, JToken value)
        {
            lock (sync)
            {
                Values[key] = value;
                // Every SetString and DeleteKey writes the whole file at once, while Unity keeps
                // changes in memory until Save is called or the application quits.
                Write();
            }
        }

        private static void Write()
        {
            JObject o = new JObject();
            foreach (KeyValuePair<string, JToken> pair in Values)
            {
                o[pair.Key] = pair.Value;
            }
            string tmp = loadedFrom + ".tmp";
            File.WriteAllText(tmp, o.ToString(Formatting.Indented));
            File.Move(tmp, loadedFrom, true);
        }
    }
}
