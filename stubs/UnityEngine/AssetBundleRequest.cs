// Stand-in for the Unity engine's AssetBundleRequest: the assets of AssetBundle.LoadAllAssetsAsync, loaded at once, so the request is done from the start.
namespace UnityEngine
{
    public class AssetBundleRequest : YieldInstruction
    {
        internal AssetBundleRequest(Object[] allAssets)
        {
            this.allAssets = allAssets;
        }

        public bool isDone => true;

        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;

        public Object[] allAssets { get; }
    }
}
