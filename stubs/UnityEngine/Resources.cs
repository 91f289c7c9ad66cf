// Stand-in for the Unity engine's Resources: text assets read from the Resources folder beside the program; art (sprites, textures, fonts) and sounds are a blank placeholder;
// a prefab is the blank placeholder, made once, that its file PATH.prefab there describes: JSON {"components": {"TYPE": {"FIELD": value}}, "children": {"NAME": {...}}},
// where a Transform field names a child of its object; a prefab without a file is missing (null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".ini", ".xml", ".csv", "" };

        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return LoadTextAsset(path) as T;
            }
            // A sprite, texture, font or clip is made for any path, whether or not an asset exists
            // there, while Unity returns null for a missing asset.
            if (typeof(T) == typeof(Sprite))
            {
                return new Sprite { name = path } as T;
            }
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture))
            {
                return new Texture2D(1, 1) { name = path } as T;
            }
            if (typeof(T) == typeof(TMPro.TMP_FontAsset))
            {
                return new TMPro.TMP_FontAsset { name = path } as T;
            }
            if (typeof(T) == typeof(AudioClip))
            {
                return new AudioClip { name = path } as T;
            }
            if (typeof(T) == typeof(GameObject))
            {
                return LoadPrefab(path) as T;
            }
            // Load<Object> and other base types give only a text asset or null here, while Unity
            // returns whatever asset is at the path.
            return null;
        }

        // Nothing is cached, so there is nothing to unload.
        public static void UnloadUnusedAssets()
        {
        }

        private static TextAsset LoadTextAsset(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string basePath = Path.Combine(Root, path.Replace('\\', '/').TrimStart('/'));
            foreach (string extension in TextExtensions)
            {
                string file = basePath + extension;
                if (File.Exists(file))
                {
                    return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
                }
            }
            return null;
        }

        private static GameObject LoadPrefab(string path)
        {
            string file = Path.Combine(Root, path.Replace('\\', '/').TrimStart('/') + ".prefab");
            if (!Prefabs.ContainsKey(file) && File.Exists(file))
            {
                Prefabs[file] = Build(Path.GetFileName(path), JObject.Parse(File.ReadAllText(file)), null);
            }
            return Prefabs.TryGetValue(file, out GameObject prefab) ? prefab : null;
        }

        private static GameObject Build(string name, JObject description, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            foreach (JProperty child in (description["children"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Build(child.Name, (JObject)child.Value, gameObject.transform);
            }
            foreach (JProperty component in (description["components"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(component.Name)).First(t => t != null);
                Component added = gameObject.AddComponent(type);
                foreach (JProperty value in ((JObject)component.Value).Properties())
                {
                    FieldInfo field = type.GetField(value.Name);
                    field.SetValue(added, field.FieldType == typeof(Transform) ? gameObject.transform.Find((string)value.Value) : value.Value.ToObject(field.FieldType));
                }
            }
            return gameObject;
        }
    }
}
