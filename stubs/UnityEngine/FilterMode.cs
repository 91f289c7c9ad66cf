// Stand-in for the Unity engine's FilterMode: how a texture is filtered when scaled.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }
}
