// Stand-in for the Unity engine's TextureWrapMode: how a texture is sampled past its edges.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }
}
