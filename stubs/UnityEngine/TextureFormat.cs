// Stand-in for the Unity engine's TextureFormat: pixel formats of textures.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }
}
