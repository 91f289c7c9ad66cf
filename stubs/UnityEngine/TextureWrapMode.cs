// Stand-in for the Unity engine's TextureWrapMode: how a texture is sampled past its edges.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Clamp = 1
    }
}
