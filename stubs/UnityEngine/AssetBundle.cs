// Stand-in for the Unity engine's AssetBundle: bundles hold art, so a bundle loaded from a file or from bytes holds one blank placeholder named after it: a blank GameObject for a model's bundle (one kept in a folder named "models"), else a blank texture.
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private Object[] assets;

        private AssetBundle(string name, bool model = false)
        {
            this.name = name;
            assets = new Object[] { model ? new GameObject(name) : new Texture2D(1, 1) { name = name } };
        }

        // As in Unity, a missing file gives null (with an error in the log).
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle(Path.GetFileName(path), Path.GetFileName(Path.GetDirectoryName(path)) == "models");
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length == 0)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
            return new AssetBundle("Memory");
        }

        // Loading is done at once, so the request is already done when it is returned.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        public Object[] LoadAllAssets()
        {
            return isDestroyed ? new Object[0] : (Object[])assets.Clone();
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return new AssetBundleRequest(LoadAllAssets());
        }

        // unloadAllLoadedObjects also destroys what was loaded from the bundle.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in assets)
                {
                    DestroyImmediate(asset);
                }
            }
            assets = new Object[0];
            DestroyImmediate(this);
        }
    }
}
