// Stand-in for the Unity engine's Resources: text assets read from the Resources folder beside the program; art (sprites, textures, fonts) and sounds are a blank placeholder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".ini", ".xml", ".csv", "" };

        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return LoadTextAsset(path) as T;
            }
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
    }
}
