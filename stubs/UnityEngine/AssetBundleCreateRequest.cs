// Stand-in for the Unity engine's AssetBundleCreateRequest: the bundle of AssetBundle.LoadFromFileAsync, loaded at once, so the request is done from the start.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : YieldInstruction
    {
        internal AssetBundleCreateRequest(AssetBundle assetBundle)
        {
            this.assetBundle = assetBundle;
        }

        public bool isDone => true;

        public AssetBundle assetBundle { get; }
    }
}
