// Stand-in for the Unity engine's TextureFormat: pixel formats of textures.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        RGBA4444 = 13,
        BGRA32 = 14
    }
}
