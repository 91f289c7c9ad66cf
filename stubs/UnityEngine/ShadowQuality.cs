// Stand-in for the Unity engine's ShadowQuality: which shadows are rendered.
namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable = 0,
        All = 2
    }
}
