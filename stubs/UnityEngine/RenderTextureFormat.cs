// Stand-in for the Unity engine's RenderTextureFormat: pixel formats of render textures.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }
}
